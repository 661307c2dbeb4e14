#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using Valdero.Provisioning;

#endregion Using directives

namespace Valdero.Runtime.Provisioning
{
    /// <summary>   
    /// A resource pool base class - implement some generic methods
    /// </summary>
    public abstract class ResourcePoolBase : ProvisionEventSource, IResourcePool, IProvisionEventSource
    {
        /// <summary>
        /// Every item known to the pool, keyed by item Id; its count is what MaximumSize limits in
        /// Provision and Available.
        /// </summary>
        protected Dictionary<string, ResourcePoolItem> all = new Dictionary<string, ResourcePoolItem>();
        /// <summary>
        /// Items handed back and waiting for reuse; Provision takes from the front of this list
        /// before asking DoProvision for new ones.
        /// </summary>
        private List<ResourcePoolItem> released = new List<ResourcePoolItem>();
        private object synchLock = new object();
        /// <summary>
        /// Set for the whole of Provision so that Available reports false while a request is in
        /// progress.
        /// </summary>
        private bool isProvisioning;

        #region properties

        protected string poolName;
        protected string poolOrder;
        private string indexServerUri;
        private string containerIP;
        private string containerPort;

        private ResourcePoolConfiguration configuration;
        private IResourcePoolManager manager;

        /// <summary>
        /// The name of the resource pool.
        /// </summary>
        public virtual string Name
        {
            get
            {
                return poolName;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Pool name property cannot be null.", "Name");
                }

                poolName = value;
            }
        }

        /// <summary>
        /// The order in which the node is activated
        /// </summary>
        public virtual string Order
        {
            get
            {
                return poolOrder;
            }
            set
            {
                poolOrder = value;
            }
        }

        /// <summary>
        /// Current state of this resource
        /// </summary>
        public Valdero.Provisioning.ResourcePoolView PoolDescription
        {
            get
            {
                return new Valdero.Provisioning.ResourcePoolView(
                    configuration.Name,
                    configuration.MaximumSize,
                    all.Count - released.Count,
                    this.GetType().Name);
            }
        }

        public virtual bool SupportPushMode
        {
            get { return false; }
        }

        public string IndexServerUri
        {
            get { return indexServerUri; }
            set { indexServerUri = value; }
        }

        public string ContainerIP
        {
            get { return containerIP; }
            set { containerIP = value; }
        }

        public string ContainerPort
        {
            get { return containerPort; }
            set { containerPort = value; }
        }

        public virtual ResourcePoolConfiguration Configuration
        {
            get
            {
                return configuration;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("configuration");
                }

                // The configuration is write-once; a second assignment throws even when the value
                // is the same object.
                if (configuration != null)
                {
                    throw new ArgumentException("Configuration can only be set once.");
                }

                configuration = value;

                // Name and Order are taken from the configuration only when no name was set
                // before, so a name set earlier is kept.
                if (string.IsNullOrEmpty(poolName))
                {
                    this.poolName   = this.configuration.Name;
                    this.Order      = configuration.Order.ToString();
                }

                // Runs after the configuration is stored, outside any lock, so overrides can read
                // Configuration.
                this.DoPostConfiguration();
            }
        }

        public IResourcePoolManager PoolManager
        {
            set
            {
                manager = value;

            }
        }

        #endregion properties

        protected ResourcePoolItem[] ReleasedInstances
        {
            get
            {
                return released.ToArray();
            }
        }

        /// <summary>
        /// Adds the item only if its Id is new; a duplicate Id is skipped without error. No lock is
        /// taken here.
        /// </summary>
        public void AddItem(ResourcePoolItem item)
        {
            if (!all.ContainsKey(item.Id))
            {
                logger.Info("adding item:" + item.Id+ " - "+item.Name);
                all.Add(item.Id, item);
            }
        }


        #region public methods

        /// <summary>
        /// Creates an instance of the <see cref="ResourcePoolBase"/> class.
        /// </summary>
        public ResourcePoolBase()
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="ResourcePoolBase"/> class.
        /// </summary>
        /// <param name="configuration">Resource pool configuration.</param>
        public ResourcePoolBase(ResourcePoolConfiguration configuration)
        {
            this.Configuration = configuration;
        }

        /// <summary>
        /// Initializes the resource pool with a given set of attributes.
        /// These attributes are pool-specific (i.e. the same interface is
        /// shared by all the implementations) and are only interpreted by the
        /// manager (i.e. users do not interact with these attributes).
        /// </summary>
        /// <param name="properties">Attributes used to configure the pool</param>
        public virtual void Init(IDictionary<string, string> properties)
        {
            // A key that is already in the metadata takes the new value.
            foreach (KeyValuePair<string, string> entry in properties)
            {
                this.metadata[entry.Key] = entry.Value;
            }
        }


        /// <summary>
        ///  Checks whether a resource is accessible and does heartbeat to update its status
        /// </summary>
        /// <param name="resourceId">ResourceId</param>
        /// <returns>ID of the resource</returns>
        public virtual String PingResource(string resourceId)
        {
            String status = String.Empty;
            ResourcePoolItem item = null;

            // Only the lookup is locked; DoPingResource runs outside the lock so a slow ping does
            // not block other pool calls.
            lock (this.synchLock)
            {
                if (all.ContainsKey(resourceId))
                {
                    item = all[resourceId];
                }
            }
            // An unknown resource Id returns an empty string, which is the same value the base
            // DoPingResource returns.
            if (item != null)
            {
                status = this.DoPingResource(item);
            }

            return status;
        }

        /// <summary>
        /// Returns a list of <see cref="ResourcePoolItem"/> objects that
        /// have been instantiated for a particular provisioning resquest.
        /// </summary>
        /// <param name="requestId">Provisioning request identifier.</param>
        /// <returns>List of resource pool items.</returns>
        public virtual List<ResourcePoolItem> GetItemsByRequestId(string requestId)
        {
            List<ResourcePoolItem> result = new List<ResourcePoolItem>();

            // Reads the dictionary without a lock; items whose RequestId is null never match.
            foreach (ResourcePoolItem item in this.all.Values)
            {
                if (item.RequestId != null && item.RequestId.Equals(requestId))
                    result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Method that request the allocation of a certain amount
        /// of resources by the means of the provisioned request
        /// </summary>
        /// <param name="request">provisionied request</param>
        public virtual void Provision(ProvisionRequest request)
        {
            // The flag is set before the argument check; a request with fewer than one resource
            // fires no event, and the finally block below clears the flag on every exit.
            lock (this.synchLock)
            {
                this.isProvisioning = true;
            }
            try {
            logger.Info("ResourcePoolBase: Provision", "");

            int nRequested = request.Resources;
            int toBeProvisioned = 0;
            string[] resources = null;

            List<ResourcePoolItem> reallocated = new List<ResourcePoolItem>();
            ProvisionResponse response = null;

            lock (this.synchLock)
            {
                if (request.Resources < 1)
                {
                    throw new ArgumentOutOfRangeException("Allocated requested must be greater than 0.");
                }

                lock (this) //avoid race condition
                {
                    // Released items are reused first and only the shortfall is provisioned new.
                    // For example, 5 requested with 2 released gives 3 new; 2 requested with 5
                    // released gives 0 new.
                    toBeProvisioned = nRequested - this.released.Count;
                    toBeProvisioned = (toBeProvisioned < 0) ? 0 : toBeProvisioned;

                    // Only new items count against the limit. With MaximumSize 10, 8 items known
                    // and 3 new ones needed, 3 > 2 and the request fails with QuotaExceeded.
                    if (toBeProvisioned > this.configuration.MaximumSize - this.all.Count)
                    {
                        response = new ProvisionResponse(
                            request.RequestId,
                            ProvisionFailure.QuotaExceeded,
                            null);
                    }
                    else // reallocate instances in the released list
                    {
                        // Slots 0 to toBeProvisioned-1 are kept for new Ids and the rest get
                        // reused Ids. With 5 requested and 3 new, slots 3 and 4 come from the
                        // released list.
                        resources = new string[nRequested];

                        // The loop always takes index 0 and then removes it, so reused items come
                        // from the front of the released list in the order they were added.
                        for (int i = toBeProvisioned; i < nRequested; i++)
                        {
                            ResourcePoolItem item = this.released[0];
                            resources[i] = item.Id;
                            reallocated.Add(item);
                            this.released.Remove(item);
                        }
                    }
                }


                // Skipped when the quota was exceeded; the event then carries the QuotaExceeded
                // response.
                if (response == null)
                {
                    List<string> provisionedItems = new List<string>();
                    List<string> reallocatedItems = new List<string>();

                    // DoProvision and ReallocateResources run while synchLock is held, so a second
                    // Provision call waits until this one finishes.
                    try
                    {
                        //inactive resources need to return their id to valdero manager
                        request.Metadata.Add("RequestId", request.RequestId);

                        //do a instruction execution
                        provisionedItems = this.DoProvision(toBeProvisioned, request.Metadata);
                        logger.Info("After DoProvision", "");

                        // "hack": API should be redesigned
                        if (provisionedItems.Count != toBeProvisioned)
                        {
                            throw new InvalidOperationException("Some requested failed to be provisioned");
                        }

                        if (reallocated != null && reallocated.Count > 0)
                        {
                            reallocatedItems = ReallocateResources(reallocated);

                            if (reallocatedItems.Count < reallocated.Count)
                            {
                                throw new InvalidOperationException("Some requested failed to be reallocated");
                            }
                        }

                        // save data
                        logger.Info("After DoProvision A", "");
                        // Copies the new Ids into the slots left free before the reused ones.
                        for (int i = 0; i < toBeProvisioned; i++)
                        {
                            resources[i] = provisionedItems[i];
                        }
                        logger.Info("After DoProvision B", "");

                        response = new ProvisionResponse(
                            request.RequestId,
                            resources);
                        logger.Info("After Response", "");
                        // Items a subclass has tagged with this RequestId are added to the pool if
                        // they are not there yet. The search reads the same dictionary, so only
                        // items that are already present can match.
                        List<ResourcePoolItem> resourcePoolItems = GetItemsByRequestId(request.RequestId);
                        foreach (ResourcePoolItem item in resourcePoolItems)
                        {
                            if (!this.all.ContainsKey(item.Id))
                                this.all.Add(item.Id, item);
                        }
                        logger.Info("After DoProvision finish", "");
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format("Error while provisioning: {0}", request), ex);

                        // Reused items go back to the end of the released list, so reuse order is
                        // not kept after a failure.
                        lock (this) //avoid race condition
                        {
                            this.released.AddRange(reallocated);
                        }

                        // provisionedItems is still empty if DoProvision threw, and
                        // reallocatedItems is empty if reuse did not start, so the rollback only
                        // gets what was really obtained.
                        this.RollbackProvision(provisionedItems, reallocatedItems);
                        response = new ProvisionResponse(request.RequestId,
                            ProvisionFailure.PoolError,
                            ex);
                    }
                }
            }

            // The event fires outside synchLock, so handlers can call back into the pool without
            // blocking; isProvisioning is still true while they run.
            this.FireProvisionEvent(request, response);
            } finally {
            lock (this.synchLock)
            {
                this.isProvisioning = false;
            }
            }
        }

        /// <summary>
        /// This method is used by the pool manager
        /// to check whether the pool is available for provisioning requests
        /// After calling this , we will execute  the Provision in next step
        /// </summary>
        /// <returns></returns>
        public virtual bool Available()
        {
            // Reads without a lock. A true result is only a hint, because another request can take
            // the last slot before Provision runs.
            return this.all.Count < this.configuration.MaximumSize && !this.isProvisioning;
        }
        #endregion public methods



        #region protected methods

        /// <summary>
        ///  Checks the status of the given resource
        /// </summary>
        /// <param name="resource">Resource</param>
        protected virtual String DoPingResource(ResourcePoolItem resource)
        {
            return String.Empty;
        }

        /// <summary>
        /// Method called after the <see cref="ResourcePoolBase.Configuration"/>
        /// is set. Can be used by concrete classes to perform initialization.
        /// This method is not called inside a synchronization lock.
        /// </summary>
        protected virtual void DoPostConfiguration()
        {
        }

        /// <summary>
        /// Method called in case of exception in the provisioning operation.
        /// This method must be capable of rolling back all the changes that
        /// have been operated in the execution context.
        /// </summary>
        /// <param name="provisionedIds">List of new instances.</param>
        /// <param name="reallocatedIds">List of reallocated instances</param>
        protected virtual void RollbackProvision(List<string> provisionedIds, List<string> reallocatedIds)
        {
        }

        /// <summary>
        /// The default reuses nothing, so any request that takes released items fails the count
        /// check in Provision unless a subclass overrides this.
        /// </summary>
        protected virtual List<string> ReallocateResources(List<ResourcePoolItem> resources)
        {
            return new List<string>();
        }

        #endregion protected methods

        #region Pool related methods

        /// <summary>
        /// Uses Dictionary.Add, so an item whose Id is already present throws here, unlike AddItem.
        /// Null items and items with empty Ids are skipped.
        /// </summary>
        protected void AddResourcePoolItem(ResourcePoolItem item)
        {
            lock (this)
            {
                logger.Info("ResourcePoolBase:AddResourcePoolItem: add item 1:" + item);
                if (item != null && !string.IsNullOrEmpty(item.Id))
                {
                    all.Add(item.Id, item);
                }
                logger.Info("ResourcePoolBase:AddResourcePoolItem: all count:" + all.Count);
            }
        }

        /// <summary>
        /// Indexing all with an unknown Id throws KeyNotFoundException before anything is removed.
        /// </summary>
        protected void RemoveResourcePoolItem(String itemId)
        {
            lock (this)
            {
                logger.Info("RemoveResourcePoolItem1: all count:" + all.Count);
                logger.Info("RemoveResourcePoolItem: itemId:" + itemId);
                released.Remove(all[itemId]);
                logger.Info("RemoveResourcePoolItem2: all count:" + all.Count);
                all.Remove(itemId);
                logger.Info("RemoveResourcePoolItem3: all count:" + all.Count);
            }
        }

        /// <summary>
        /// Keeps the released list free of duplicates, which Provision relies on when it takes
        /// items from the front.
        /// </summary>
        protected void AddReleasedResourcePoolItem(ResourcePoolItem item)
        {
            lock (this)
            {
                if (!released.Contains(item))
                {
                    released.Add(item);
                }
            }
        }

        /// <summary>
        /// Takes no lock, unlike the other pool helpers, and throws for an unknown Id.
        /// </summary>
        protected void RemoveReleasedResourcePoolItem(String itemId)
        {
            released.Remove(all[itemId]);
        }

        protected ResourcePoolItem GetResourcePoolItem(string itemId)
        {
            lock (this)
            {
                // Builds a log line of the item count followed by every Id; its cost grows with
                // the pool size.
                string toString = ":" + all.Count + ":";
                foreach (ResourcePoolItem item in all.Values)
                {
                    toString = toString + ":" + item.Id;
                }
                logger.Info("all items:" + toString);
                logger.Info("item id :" + itemId);
                // Returns null for a null or empty Id as well as for an unknown one.
                if (!String.IsNullOrEmpty(itemId) && all.ContainsKey(itemId))
                {
                    return all[itemId];
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion Pool related methods


        public abstract IList<ResourcePoolItem> List();

        public abstract void Release(IList<String> itemIds, bool force);

        public abstract void Terminate();


        #region abstract routines
        
        /// <summary>
        /// Must return exactly nInstances Ids; any other count makes Provision fail and roll back.
        /// </summary>
        protected abstract List<String> DoProvision(
            int nInstances,
            IDictionary<string, string> properties);

        #endregion


        /// <summary>
        /// Explicit implementation that returns the base Metadata, the same dictionary Init fills.
        /// </summary>
        System.Collections.Generic.IDictionary<string, string> Valdero.Runtime.Provisioning.IProvisionEventSource.Metadata
        {
            get { return base.Metadata; }
        }
    }
}
