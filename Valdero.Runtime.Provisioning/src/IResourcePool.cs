using System;
using System.Collections.Generic;
using System.Linq;

using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning
{
    /// <summary>
    /// A resource pool is an entity responsible to provide Valdero resources according to the on-demand request from an Valdero cloud. 
    /// An example could be the need to add more nodes for handling an increased work load or to release nodes because they are not longer needed.
    /// </summary>
    public interface IResourcePool : IProvisionEventSource
    {
        /// <summary>
        /// Used in OrderProvisionStrategy's diagnostic message when no pool is available.
        /// </summary>
        string Name { get; set;}

        /// <summary>
        /// Held as a string but must parse as an integer for OrderProvisionStrategy, which tries
        /// lower values first.
        /// </summary>
        String Order { get; set;}

        ResourcePoolConfiguration Configuration { get;  }

        /// <summary>
        /// Gets the pool description.
        /// </summary>
        ResourcePoolView PoolDescription { get; }

        /// <summary>
        /// Gets or sets the index service(R) host to be used for locating resource of this pool
        /// </summary>
        string IndexServerUri { get; set; }

         /// <summary>
        ///  Gets or sets the container ip.
        /// </summary>
        string ContainerIP { get; set; }

        /// <summary>
        ///  Gets or sets the container port.
        /// </summary>
        string ContainerPort { get; set; }
        
        /// <summary>
        /// Sets the Resource Provisioner manager.
        /// </summary>
        IResourcePoolManager PoolManager { set; }

        /// <summary>
        /// Gets whether the pool supports the push mode.
        /// </summary>
        bool SupportPushMode { get;}

        /// <summary>
        /// Initializes the pool.
        /// </summary>
        /// <param name="properties">List of properties for configuring the pool.</param>
        void Init(IDictionary<string, string> properties);

        /// <summary>
        /// Provision nodes according to the specified request.
        /// </summary>
        /// <param name="request">A provision request.</param>
        void Provision(ProvisionRequest request);

        /// <summary>
        /// Creates a pool item and add it to the pool internal listing.
        /// </summary>
        /// <param name="item">Item to be added.</param>
        void AddItem(ResourcePoolItem item);

        /// <summary>
        /// Gets a list of active items corresponding to
        /// resources that have been requested for the specified
        /// provision request.
        /// </summary>
        /// <param name="requestId">A provision request identifier.</param>
        /// <returns>A list of active pool items.</returns>
        List<ResourcePoolItem> GetItemsByRequestId(String requestId);

        /// <summary>
        /// List all the running instances.
        /// </summary>
        IList<ResourcePoolItem> List();

        /// <summary>
        /// Maps a resource identifier to the endpoint it can be reached at; the mock pool returns
        /// null when the identifier cannot be resolved.
        /// </summary>
        string PingResource(string resource);

        /// <summary>
        /// Release the unnecessary instances.
        /// </summary>
        void Release(IList<string> itemIds, bool force);

        /// <summary>
        /// Terminate all instances.
        /// </summary>
        void Terminate();

        /// <summary>
        /// OrderProvisionStrategy calls this on every candidate and picks the lowest-ordered pool
        /// that returns true; pools returning false are never selected.
        /// </summary>
        bool Available();
    }
}
