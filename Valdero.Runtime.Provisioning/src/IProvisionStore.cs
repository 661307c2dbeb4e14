using System;
using System.Collections.Generic;
using System.Linq;

using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning
{
    /// <summary>
    /// Defines an interface for storing provision data.
    /// Implementations of this inteface can use storage facilities
    /// such as databases or flat files.
    /// </summary>
    public interface IProvisionStore
    {
        /// <summary>
        /// Adds the specified provision request to the store.
        /// </summary>
        /// <param name="request">The item to be added into the store.</param>
        /// <returns><see langword="true" /> if the request has been correctly
        /// added into the store; otherwise <see langword="false" />.</returns>
        bool Add(ProvisionData request);

        /// <summary>
        /// Finds a provision request by its identifier.
        /// </summary>
        /// <param name="requestId">The request identifier.</param>
        /// <returns>The provision request with the give identifier if any; otherwise
        /// <see langword="null" />.</returns>
        ProvisionData Find(String requestId);

        /// <summary>
        /// Finds all the provision requests in the specified status.
        /// </summary>
        /// <param name="status">The request status.</param>
        /// <returns>A list of provision request that are in the given status.</returns>
        IList<ProvisionData> Find(ProvisionRequestStatus? status);

        /// <summary>
        /// Removes the specified request from the store.
        /// </summary>
        /// <param name="requestId">The request identifier.</param>
        /// <returns><see langword="true" /> if the specified request is
        /// removed; otherwise <see langword="false" />.</returns>
        bool Remove(String requestId);

        /// <summary>
        /// Updates the specified request in the store.
        /// </summary>
        /// <param name="request">The item to be updated.</param>
        /// <returns><see langword="true" /> if the specifed request has been
        /// updated; otherwise <see langword="false" />.</returns>
        bool Update(ProvisionData request);

        /// <summary>
        /// Removes all requests from the store.
        /// </summary>
        void Clear();

        /// <summary>
        /// Initializes the store.
        /// </summary>
        void Init();

        /// <summary>
        /// Shutdowns the store.
        /// </summary>
        void Shutdown();
    }
}
