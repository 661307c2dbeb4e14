using System;
using System.Collections.Generic;
using System.Linq;

using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning.Mock
{
    /// <summary>
    /// Mock pool for assessing the mechanisms related to Valdero provision monitoring. 
    /// It can be used as a template for creating other pools.
    /// List(): it returns a list of active instances 
    /// Release(): terminates a list of instances.
    /// Terminate(): terminates all the active instances.
    /// The IP is not used; each provisioned item is identified by a local port, 
    /// which allows us to launch the different nodes on the same box. 
    /// </summary>
    public class MockResourcePool : ResourcePoolBase
    {
        /// <summary>
        /// Each instance keeps its own active list, but the port counter is static, so identifiers
        /// stay distinct across all mock pools in the process.
        /// </summary>
        private MockResourcePoolConfiguration configuration;
        /// <summary>
        /// Next local port handed out; provisioning three nodes from a fresh start yields
        /// "localhost-9093", "localhost-9094" and "localhost-9095".
        /// </summary>
        private static int port = 9093;

        private List<ResourcePoolItem> active = new List<ResourcePoolItem>();

        public MockResourcePool(MockResourcePoolConfiguration mockConfig) : base(mockConfig)
        {
            configuration = mockConfig;
        }

        /// <summary>
        /// List the all running instances.
        /// </summary>
        /// <returns></returns>
        public override IList<ResourcePoolItem> List()
        {
            // Returns the live list itself, so callers see later changes and can alter the pool's
            // contents.
            return active;
        }

        /// <summary>
        /// Unknown identifiers are skipped without error; found items move from the active list to
        /// the released list. The force flag has no effect here.
        /// </summary>
        public override void Release(IList<string> items, bool force)
        {
            foreach (string id in items) {
                MockResourcePoolItem m=null;
                // Casting each active item to MockResourcePoolItem means any other item type in
                // the list throws here.
                foreach(MockResourcePoolItem mc in active){
                    if (mc.Id.Equals(id)) { 
                        m=mc; 
                        break;
                    }
                }
                if (m != null)
                {
                    active.Remove(m);
                    AddReleasedResourcePoolItem(m);
                }
            }
        }

        /// <summary>
        /// Terminate all the running instances.
        /// </summary>
        public override void Terminate()
        {
            // Clears the active list only; the items are not recorded as released.
            active.Clear();
        }

        public override string PingResource(string resource)
        {
            try
            {
                // Only identifiers produced by DoProvision are accepted; anything else, including
                // an unparsable port, is logged and gives null.
                if (!resource.StartsWith("localhost-"))
                {
                    throw new Exception("Resource identifier is invalid.");
                }
                int resourceId = Int32.Parse(resource.Substring(10));
               return String.Format("tcp://localhost:{0}/Valdero", resourceId);
            }
            catch (Exception ex)
            {
                ProvisionEventSource.logger.Error("Resource (id: " + resource + ") is unknown.", ex);
                return null;
            }

        }

        protected override List<string> DoProvision(int nInstances, IDictionary<string, string> properties)
        {
            List<String> ids = new List<String>();
            for (int i = 0; i < nInstances; i++)
            {
                // The counter is incremented without synchronization, so concurrent provisioning
                // on any mock pool could reuse a port.
                String id = String.Format("localhost-{0}", port++);
                MockResourcePoolItem mri = new MockResourcePoolItem(id, "MockItem #" + id, DateTime.Now,
                    ItemState.Running);
                this.AddResourcePoolItem(mri);
                active.Add(mri);
                ids.Add(mri.Id);
            }
            return ids;
        }

        /// <summary>
        /// Reallocates failed resources and makes them again available.
        /// </summary>
        /// <param name="resources">A list of resources.</param>
        /// <returns>A list of reallocated resource identifiers.</returns>
        protected override List<string> ReallocateResources(List<ResourcePoolItem> resources)
        {
            var reallocatedResources = new List<string>();
            foreach (var item in resources)
            {
                this.RemoveReleasedResourcePoolItem(item.Id);
                this.active.Add(item);
                reallocatedResources.Add(item.Id);
            }

            return reallocatedResources;
        }

        /// <summary>
        /// Rolls back the provisioning operations by putting back failed nodes
        /// in the list of used ones and releasing correctly provisioned resources.
        /// </summary>
        /// <param name="provisionedIds">The identifiers composing the provisioning response..</param>
        /// <param name="reallocatedIds">The identifiers of reallocated failed resources.</param>
        protected override void RollbackProvision(List<string> provisionedIds, List<string> reallocatedIds)
        {
            // The index is stepped back after RemoveAt so the item that shifts into the removed
            // slot is still checked.
            for (int i = 0; i < this.active.Count; i++)
            {
                MockResourcePoolItem item = (MockResourcePoolItem)this.active[i];
                if (provisionedIds.Contains(item.Id) || reallocatedIds.Contains(item.Id))
                {
                    this.active.RemoveAt(i);
                    i--;
                    this.AddReleasedResourcePoolItem(item);
                }
            }
        }




    }
    [Serializable()]
        class MockResourcePoolItem : ResourcePoolItem
        {
            
            public MockResourcePoolItem(String id, String name, DateTime startTime, ItemState state) :
                base(id, name, startTime, state)
            { }
        }
}
