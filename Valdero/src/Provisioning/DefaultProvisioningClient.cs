using System;
using System.Collections.Generic;

using Valdero.Entity;
using Valdero.Runtime;
using System.Runtime.Serialization;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Default implementation of the <see cref="IProvisioningClient"/> interface able to contacts an Valdero provisioning
    /// service for requesting and releasing resource using the Web service protocol inherited from
    /// <see cref="DefaultServiceClient"/> class.
    /// </summary>
    [Serializable]
    public class DefaultProvisioningClient : DefaultServiceClient, IProvisioningClient
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultProvisioningClient"/> class.
        /// </summary>
        /// <param name="clientName">string containing the client identification</param>
        /// <param name="service">string containing the remote service name</param>
        /// <param name="serviceUrl">string containing the URL of the remote service</param>
        public DefaultProvisioningClient(string clientName, string service, string serviceUrl)
            : base(clientName, service, serviceUrl)
        {
        }

        /// <summary>
        /// Serialization constructor; all state is restored by the base class, since this class
        /// adds no fields of its own.
        /// </summary>
        public DefaultProvisioningClient(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        #region IProvisioningClient Members

        /// <summary>
        /// Requests a provisioning operation with the service. Depending on the implementation this operation can
        /// be blocking or not, thus returning to the caller immediately with information on the status of the request.
        /// </summary>
        /// <param name="request">a <see cref="ProvisionRequest"/> instance containing information about the requested 
        /// resources such as the pool to acquire them from, the number of resources to acquire and so on</param>
        /// <returns>a <see cref="ProvisionResponse"/> instance containing the result or a <b>null</b> value if something wrong happened</returns>
        public ProvisionResponse Provision(ProvisionRequest request)
        {
            // Stays null when the reply is neither an EmptyMessage nor an exception, so callers
            // must handle a null result as well as a Failed response.
            ProvisionResponse result = null;

            try
            {
                // retrieve host name or ip address to be sent to the server for creating a
                // more detailed description of the client

                // if the host is null we rely on the client name which typically includes
                // the host name in it
                String hostName = string.IsNullOrEmpty(host) ? clientName : host;

                // create the message
                ProvisionRequestMessage message = new ProvisionRequestMessage(hostName, request);
                // send the message
                Message response = MessageDispatcher.SendMessage(this.serviceUrl, message);

                // if we receive an EmptyMessage, means that operation has been successfully completed
                if (response is Valdero.Entity.EmptyMessage)
                {
                    // A Pending response, not Succeeded: the EmptyMessage only confirms the
                    // request was accepted, and the outcome must be read later through
                    // QueryRequest.
                    result = new ProvisionResponse(request.RequestId);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from sending, is turned into a Failed response with
                // ProvisionFailure.Other instead of being thrown to the caller.
                result = new ProvisionResponse(request.RequestId, ProvisionFailure.Other, e);
            }

            return result;
        }

        /// <summary>
        /// Releases a single resource assigned to the client.
        /// </summary>
        /// <param name="resourceId">the identifier of the resource to release</param>
        /// <returns>an exception if something goes wrong or a null if the operation succeeded</returns>
        public Exception Release(string resourceId)
        {
            // Wraps the single identifier in a List so the list overload reuses it directly
            // without a second copy.
            List<String> rs = new List<string>();
            rs.Add(resourceId);
            return Release(rs);
        }

        /// <summary>
        /// Releases a list of resources.
        /// </summary>
        /// <param name="resources">the list of resources identifiers to release</param>
        /// <returns>an exception if something goes wrong or a null if the operation succeeded</returns>
        public Exception Release(IList<string> resources)
        {
            List<String> rid = null;
            
            // transform the collection of resources in a list of resource identifiers
            
            // a List<> already provides what we need and offers better performances
            if (resources is List<String>)
            {
                // The caller's list is passed on as is, so changes the caller makes to it before
                // sending are reflected in the message.
                rid = resources as List<String>;
            }
            else
            {
                // copy the identifiers in this new list
                rid = new List<String>();
                // A null argument makes AddRange throw outside the try block, so that exception
                // reaches the caller instead of being returned.
                rid.AddRange(resources);
            }
            
            // create the message
            ReleaseRequestMessage request = new ReleaseRequestMessage(rid);

            // send the message and receive a confirmation
            try
            {
                Message response = MessageDispatcher.SendMessage(this.serviceUrl, request);

                if (response is EmptyMessage)
                {
                    return null;
                }

                // The ErrorMessage cause is returned rather than thrown, matching the
                // return-an-exception contract of this method.
                if (response is ErrorMessage)
                {
                    Exception cause = (response as ErrorMessage).Cause;
                    return cause;
                }
            }
            catch (Exception e)
            {
                return e;
            }

            // Any reply other than EmptyMessage or ErrorMessage is treated as success.
            return null;
        }

        /// <summary>
        /// Queries the list of pools known by the server.
        /// </summary>
        /// <exception cref="Exception">if something goes wrong</exception>
        /// <returns>a list of server known pools</returns>
        public IList<ResourcePoolView> ListPools()
        {
            // create the message
            ProvisionQueryMessage message = new ProvisionQueryMessage(ProvisionQueryMethod.Pool, null);
            // send the message and receive a response
            try
            {
                Message response = MessageDispatcher.SendMessage(this.serviceUrl, message);

                // A null identifier list with the Pool method asks the service for the pools
                // themselves rather than their resources.
                if (response is CollectionMessage<ResourcePoolView>)
                {
                    CollectionMessage<ResourcePoolView> reply = response as CollectionMessage<ResourcePoolView>;
                    IList<ResourcePoolView> pools = reply.Data as IList<ResourcePoolView>;

                    // The data may be some other enumerable; it is copied into a list so callers
                    // always get an IList.
                    if (pools == null)
                    {
                        pools = new List<ResourcePoolView>();

                        foreach (ResourcePoolView pool in reply.Data)
                        {
                            pools.Add(pool);
                        }
                    }

                    return pools;
                }
                else if (response is ErrorMessage)
                {
                    ErrorMessage error = response as ErrorMessage;
                    throw error.Cause;
                }
                else
                {
                    throw new Exception("Unexpected response from the service - Message type: " + response.GetType().FullName);
                }
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the exception's stack trace to this point.
                throw e;
            }
        }

        /// <summary>
        /// Queries a pool for resources. If the specified pool name is <b>null</b> it returns information
        /// about all resources available via any pool, otherwise only information for resources in the specified
        /// pool are returned.
        /// </summary>
        /// <exception cref="Exception">if something goes wrong</exception>
        /// <param name="poolName">the resource pool name or null</param>
        /// <returns>a list of information about resources available through the specified pool or all pools if it is null</returns>
        public IList<ResourcePoolItemView> QueryPool(String poolName)
        {
            // A null name triggers one pool query per known pool; a resource in several pools
            // appears once per pool in the result.
            if (poolName == null)
            {
                // retrieve all known resources
                List<ResourcePoolItemView> all = new List<ResourcePoolItemView>();
                //  retrieve pools
                IList<ResourcePoolView> pools = this.ListPools();

                // interrogate pools recursively
                foreach (ResourcePoolView pool in pools)
                {
                    // get information on resources allocated within the pool
                    IList<ResourcePoolItemView> rs = this.QueryPool(pool.Name);
                    // add the result to the cumulative result list
                    all.AddRange(rs);
                }

                return all;
            }
            else
            {
                // create the query message
                ProvisionQueryMessage message = new ProvisionQueryMessage(ProvisionQueryMethod.Pool, new String[] { poolName });
                // send the message and read back the response
                try
                {
                    // With the Pool method and one pool name the service replies with resource
                    // items rather than pool views.
                    Message response = MessageDispatcher.SendMessage(this.serviceUrl, message);

                    if (response is CollectionMessage<ResourcePoolItemView>)
                    {
                        CollectionMessage<ResourcePoolItemView> reply = response as CollectionMessage<ResourcePoolItemView>;
                        IList<ResourcePoolItemView> resources = reply.Data as IList<ResourcePoolItemView>;

                        // create a convenient list if this cast fails
                        if (resources == null)
                        {
                            resources = new List<ResourcePoolItemView>();

                            foreach (ResourcePoolItemView resource in reply.Data)
                            {
                                resources.Add(resource);
                            }
                        }

                        return resources;
                    }
                    else if (response is ErrorMessage)
                    {
                        ErrorMessage error = response as ErrorMessage;
                        throw error.Cause;
                    }
                    else
                    {
                        throw new Exception("Unexpected response from the service - Message type: " + response.GetType().FullName);
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// Queries a single resource with the specified identifier.
        /// </summary>
        /// <exception cref="Exception">if something goes wrong</exception>
        /// <param name="resourceId">the identifier of the resource interested in</param>
        /// <returns>an information on the queried resource</returns>
        public ResourcePoolItemView QueryResource(string resourceId)
        {
            List<String> resources = new List<string>();
            resources.Add(resourceId);
            IList<ResourcePoolItemView> results = this.QueryResources(resources);

            // An unknown identifier yields an empty result, which becomes null here instead of an
            // exception.
            if (results.Count > 0)
            {
                // we have a specific resource, provisioned or not, we return it
                return results[0];
            }

            return null;
        }

        /// <summary>
        /// Queries information about the resources identified by the specified list of resource identifiers.
        /// </summary>
        /// <exception cref="Exception">if something goes wrong</exception>
        /// <param name="resources">the list of resource identifiers</param>
        /// <returns>the list of of information on the queried resources, for each of them</returns>
        public IList<ResourcePoolItemView> QueryResources(IList<string> resources)
        {
            // create the resource query message
            ProvisionQueryMessage message = new ProvisionQueryMessage(ProvisionQueryMethod.Resource, resources);
            // send the message and read back the result
            Message response = MessageDispatcher.SendMessage(this.serviceUrl, message);

            if (response is CollectionMessage<ResourcePoolItemView>)
            {
                CollectionMessage<ResourcePoolItemView> reply = response as CollectionMessage<ResourcePoolItemView>;
                IList<ResourcePoolItemView> results = reply.Data as IList<ResourcePoolItemView>;

                // create a convenient list if this cast fails
                if (results == null)
                {
                    results = new List<ResourcePoolItemView>();

                    foreach (ResourcePoolItemView result in reply.Data)
                    {
                        results.Add(result);
                    }
                }

                return results;
            }
            else if (response is ErrorMessage)
            {
                ErrorMessage error = response as ErrorMessage;
                throw error.Cause;
            }
            else
            {
                throw new Exception("Unexpected response from the service - Message type: " + response.GetType().FullName);
            }
        }

        /// <summary>
        /// Queries information about a single provisioning request.
        /// </summary>
        /// <exception cref="Exception">if something goes wrong</exception>
        /// <param name="requestId">the globally unique identifier of the provisioning request</param>
        /// <returns>the result of the provisioning request</returns>
        public ProvisionResponse QueryRequest(string requestId)
        {
            List<String> requests = new List<string>();
            requests.Add(requestId);
            IList<ProvisionResponse> responses = QueryRequests(requests);

            // Only the first response is returned; any further entries are ignored.
            if (responses.Count > 0)
            {
                // only on response expected
                return responses[0];
            }

            return null;
        }

        /// <summary>
        /// Queries a list of provisioning requests.
        /// </summary>
        /// <exception cref="Exception">if something goes wrong</exception>
        /// <param name="requests">a list of identifiers of the provisioning requests</param>
        /// <returns>the list of responses to the provisioning requests</returns>
        public IList<ProvisionResponse> QueryRequests(IList<string> requests)
        {
            // The Request method queries by provisioning request identifier, returning responses
            // in the form produced by Provision.
            IList<ProvisionResponse> responses = null;
            // create the message
            ProvisionQueryMessage message = new ProvisionQueryMessage(ProvisionQueryMethod.Request, requests);
            // send the message and read back the response
            Message response = MessageDispatcher.SendMessage(this.serviceUrl, message);

            if (response is CollectionMessage<ProvisionResponse>)
            {
                CollectionMessage<ProvisionResponse> reply = response as CollectionMessage<ProvisionResponse>;
                responses = reply.Data as IList<ProvisionResponse>;

                // create a convenient list if this cast fails
                if (responses == null)
                {
                    responses = new List<ProvisionResponse>();

                    foreach (ProvisionResponse eachResponse in reply.Data)
                    {
                        responses.Add(eachResponse);
                    }
                }

                return responses;
            }
            else if (response is ErrorMessage)
            {
                ErrorMessage error = response as ErrorMessage;
                throw error.Cause;
            }
            else
            {
                throw new Exception("Unexpected response from the service - Message type: " + response.GetType().FullName);
            }
        }

        #endregion
    }
}
