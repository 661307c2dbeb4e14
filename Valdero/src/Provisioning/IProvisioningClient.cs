using System;
using System.Collections.Generic;

namespace Valdero.Provisioning
{
    /// <summary>
    /// A provisioning client.
    /// </summary>
    /// <remarks>
    /// A provisioning client is responsible for creating, querying and releasing provisions.
    /// Typically, these providers use Cloud Computing services offered by vendors such as
    /// Amazon or GoGrid, in order to lease resources for their subsequent configuration and utilization.
    /// </remarks>
    public interface IProvisioningClient : Valdero.Runtime.IServiceClient
    {
        /// <summary>
        /// Provisions several resources according to the given parameters.
        /// </summary>
        /// <param name="request">The parameters of the provision</param>
        /// <returns>The response object</returns>
        ProvisionResponse Provision(ProvisionRequest request);
        
        /// <summary>
        /// Releases a resource from the cloud.
        /// </summary>
        /// <param name="resourceId">The id of the resource</param>
        /// <returns>The result of the release request</returns>
        Exception Release(string resourceId);
        
        /// <summary>
        /// Releases a list of resources from the cloud.
        /// </summary>
        /// <param name="resources">The list of resources to be released</param>
        /// <returns>The result of the release request</returns>
        Exception Release(IList<string> resources);
        
        /// <summary>
        /// Lists the resource pools defined for the specified service client.
        /// </summary>
        /// <returns></returns>
        IList<ResourcePoolView> ListPools();
        
        /// <summary>
        /// Queries the specified resource pool.
        /// </summary>
        /// <param name="poolName">The name of the resource pool</param>
        /// <returns></returns>
        IList<ResourcePoolItemView> QueryPool(string poolName);

        /// <summary>
        /// Queries the resource about its status.
        /// </summary>
        /// <param name="resourceId">The id of the resource</param>
        /// <returns>The response of the query</returns>
        ResourcePoolItemView QueryResource(string resourceId);
        
        /// <summary>
        /// Queries the resources about their status.
        /// </summary>
        /// <param name="resources">The list of resources to be queried</param>
        /// <returns>The response of the queries</returns>
        IList<ResourcePoolItemView> QueryResources(IList<string> resources);
        
        /// <summary>
        /// Queries about the request of provisions
        /// </summary>
        /// <param name="requestId">The id of the request</param>
        /// <returns>The response of the query</returns>
        /// <remarks>
        /// Only Amazon has such feature. Therefore, for the other resource providers,
        /// the ProvisionResponse object returned will just be null. However the response
        /// returned by the response due to the unsupport of the feature is just Ok, not
        /// returning any exception.
        /// </remarks>
        ProvisionResponse QueryRequest(string requestId);
        
        /// <summary>
        /// Queries about the request of provisions
        /// </summary>
        /// <param name="requests">The list of requests</param>
        /// <returns>The response of the queries</returns>
        /// <remarks>
        /// Only Amazon has such feature. Therefore, for the other resource providers,
        /// the ProvisionResponse object returned will just be null. However the response
        /// returned by the response due to the unsupport of the feature is just Ok, not
        /// returning any exception.
        /// </remarks>
        IList<ProvisionResponse> QueryRequests(IList<string> requests);

    }
}
