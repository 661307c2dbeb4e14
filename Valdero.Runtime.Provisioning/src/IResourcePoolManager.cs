using System;
using System.Collections.Generic;

using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning
{
    /// <summary>
    /// Defines an interface provisioning manager.
    /// </summary>
    public interface IResourcePoolManager : IProvisionEventSource
    {
        #region Events

        /// <summary>
        /// Occurs when one of the resources under management's process
        /// becomes active.
        /// </summary>
        event EventHandler<ResourceActiveEventArgs> ResourceActive;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the list of resource pools managed by this manager.
        /// </summary>
        List<IResourcePool> ResourcePools { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the manager.
        /// </summary>
        /// <param name="properties">A list of properties specific to the
        /// resource provisioning manager.</param>
        void Init(IDictionary<String, String> properties);

        /// <summary>
        /// Shutwdowns this manager.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Provision the new nodes to according to the specified request.
        /// </summary>
        /// <param name="request">A provision request.</param>
        void Provision(ProvisionRequest request);

        /// <summary>
        /// Releases the given list of resources.
        /// </summary>
        /// <param name="resources">A list of resource identifiers.</param>
        void Release(IList<string> resources);

        #endregion
    }
}
