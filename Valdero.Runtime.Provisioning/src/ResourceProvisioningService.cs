#region Using directives

using System;
using System.Collections.Generic;
using Valdero.Entity;
using Valdero.Monitoring;
using Valdero.Provisioning;
using Valdero.Runtime.Heartbeat;

#endregion Using directives


namespace Valdero.Runtime.Provisioning
{
	public class ResourceProvisioningService : ResourceProvisioningServiceBase,
                                              IMonitorable
	{
        private object synchLock = new object();
        /// <summary>
        /// Stays null unless IsMonitorable is true when InitMonitoring runs during start-up.
        /// </summary>
        private IDictionary<string, ProvisionMonitoringData> monitoring = null;
        private bool bMonitorable = false;
        private IResourcePoolManager poolManager;
        protected IProvisionStore store;

        #region Public properties

        /// <summary>
        /// For service user to configure whether to monitor or not
        /// </summary>
        public bool IsMonitorable
        {
            get
            {
                return bMonitorable;
            }
            set
            {
                bMonitorable = value;
            }
        }

        #endregion Public properties

        public IResourcePoolManager ResourcePoolManager
        {
            get { return poolManager; }
            set { poolManager = value; }
        }

        public IProvisionStore Store
        {
            get { return store; }
            set { store = value; }
        }

        #region Overrided state management methods

        /// <summary>
        /// Initializes the provisioning service, setting up the database and registering the
        /// available resource pools.
        /// </summary>
        /// <returns><c>true</c> if the service startup was successful.</returns>
        protected override bool DoStart()
        {
            // The store, the pool manager and monitoring are set up only if the base start
            // succeeds.
            bool result = base.DoStart();
            
            if (result)
            {
                if (store == null)
                {
                    logger.Warn("Provisioning store not set, using in memory store.");
                    store = new InMemoryProvisionStore();
                }

                // Falls back to an in-memory store when none was set, so stored requests are not
                // kept across restarts in that case.
                store.Init();

                String indexServerUri = Container.NodeInfo.IndexServerUri;
                String containerIP = Container.NodeInfo.Host;
                String containerPort = Container.NodeInfo.Port.ToString();
                logger.Info("IndexServerUri*****:" + indexServerUri);

                Dictionary<String, String> properties = new Dictionary<string, string>();

                properties.Add("IndexServerUri", indexServerUri);
                properties.Add("ContainerIP", containerIP);
                properties.Add("ContainerPort", containerPort);

                // The shared authentication key is passed on only when a security manager is
                // present.
                if (Container.SecurityManager != null)
                {
                    string securityKey = Container.SecurityManager.Properties["SharedAuthenticationKey"];

                    properties.Add("SharedAuthenticationKey", securityKey);
                }

                
                logger.Debug("Set ResourcePool IndexServerUri to " + Container.NodeInfo.ToStringTest());

                // The handlers are attached before Init so that events raised while the pools
                // start up are not lost, and removed first so a restart attaches them once.
                poolManager.ProvisionCompleted -= OnProvisionProcessed;
                poolManager.ProvisionFailed -= OnProvisionProcessed;
                poolManager.ResourceActive -= OnProvisionResourceConnected;
                poolManager.ProvisionCompleted += OnProvisionProcessed;
                poolManager.ProvisionFailed += OnProvisionProcessed;
                poolManager.ResourceActive += OnProvisionResourceConnected;   //we need to register heart beat source

                poolManager.Init(properties);

                InitMonitoring();
            }

            return result;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        /// <returns><c>true</c> if the service is stopped successfully.</returns>
        protected override bool DoStop()
        {
            // Each shutdown step is tried even if an earlier one fails, and any failure makes the
            // result false; base.DoStop is always called.
            bool result = true;

            try
            {
                poolManager.Shutdown();
            }
            catch (Exception ex)
            {
                logger.Error("ResouceProvisioningService: cannot shut down the pool manager.", ex);
                result = false;
            }

            try
            {
                store.Shutdown();
            }
            catch (Exception ex)
            {
                logger.Error("ResouceProvisioningService: cannot shut down provision store.", ex);
                result = false;
            }

            result = base.DoStop() && result;

            return result;
        }

        #endregion Overrided state management methods

        #region Overrided message handlers

        /// <summary>
        /// Request the release of a provisioned resource.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        protected override Message HandleReleaseRequestMessage(ReleaseRequestMessage input)
        {
            List<string> resources = input.Resources;

            try
            {
                this.poolManager.Release(resources);
                return new EmptyMessage();
            }
            catch (Exception ex)
            {
                return new ErrorMessage(ex);
            }
        }

        /// <summary>
        /// Requests the provisoning of resources
        /// </summary>
        /// <param name="input">The message holding the provisioning request.</param>
        /// <returns></returns>
        protected override Message HandleProvisionRequestMessage(ProvisionRequestMessage input)
        {
            Message result = new EmptyMessage();
            logger.Info("ResourceProvisioningService:HandleProvisionRequestMessage:input:"+input);
            logger.Info("ResourceProvisioningService::HandleProvisionRequestMessage:PoolManager type:" + this.poolManager.GetType());
            // Null input is recorded as an error, but the code goes on into the try block, where
            // input.Request throws and the catch replaces that result.
            if (input == null || input.Request == null)
            {
                result = ErrorMessage.CreateErrorMessage(new ArgumentNullException("ProvisionRequest"));
            }

            try
            {
                // The request is stored before Provision runs, because the completion handler
                // looks it up to find the reply target; a RequestId that is already stored throws
                // here.
                this.AddProvisionData(input.Request, input.SourceNode, input.SourceService);

                // Returns an empty message at once; the real outcome goes back later through
                // OnProvisionProcessed.
                this.poolManager.Provision(input.Request);
            }
            catch (Exception ex)
            {
                logger.Error("ResourceProvisioningService::HandleProvisionRequestMessage:Error provisioning resources:"+ex.Message, ex);
                result = ErrorMessage.CreateErrorMessage(ex);
            }

            return result;
        }

        protected override Message HandleProvisionQueryMessage(ProvisionQueryMessage input)
        {
            Message result = null;

            switch (input.Method)
            {
                case ProvisionQueryMethod.Pool:
                    // Named pools answer with their resources, which DefaultProvisioningClient.QueryPool reads.
                    if (input.Identifiers != null)
                    {
                        return new CollectionMessage<ResourcePoolItemView>(this.QueryResources(null, input.Identifiers));
                    }
                    ICollection<ResourcePoolView> pools = this.QueryPools(input.Identifiers);
                    result = new CollectionMessage<ResourcePoolView>(pools);
                    return result;
                case ProvisionQueryMethod.Request:
                    ICollection<ProvisionResponse> provisions = this.QueryRequests(input.Identifiers);
                    result = new CollectionMessage<ProvisionResponse>(provisions);
                    return result;
                case ProvisionQueryMethod.Resource:
                    ICollection<ResourcePoolItemView> resources = this.QueryResources(input.Identifiers);
                    result = new CollectionMessage<ResourcePoolItemView>(resources);
                    return result;
                default:
                    return ErrorMessage.CreateErrorMessage("Unknown query");
            }
        }

        #endregion Message handlers

        #region Event handlers

        /// <summary>
        /// Receives the notification that a resource has been actived.
        /// To register the resource with Index Server already so that it can do heart beat with IndexServer
        /// Actually, only instance IP and instance port are needed
        /// Before this method is called,Instance's IP and port should be ready.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event argumentes.</param>
        private void OnProvisionResourceConnected(Object sender, ResourceActiveEventArgs args)
        {
            try
            {
                //connect to the resource
                IndexServerRegistrationMessage message =
                    new IndexServerRegistrationMessage(Container.NodeInfo.Uri);
                // Tells the new resource where to register so it can send heartbeats; a failed
                // contact is only logged and monitoring is still updated.
                Message response = MessageDispatcher.SendMessage(
                    Container.NodeInfo.Uri,
                    args.ResourceUri,
                    message);

                ErrorMessage error = response as ErrorMessage;
                logger.Info("ResourceProvisioningService:OnProvisionResourceConnected:connect succesfully the resource:" + args.ResourceUri);

                if (error != null)
                {
                    logger.Error("ResourceProvisioningService:OnProvisionResourceConnected:Cannot contact the container instance on : " + args.ResourceUri, error.Cause);
                }

                ProvisionMonitoringData data = null;

                lock (synchLock)
                {
                    //update monitoring data if any
                    ProvisionData provision = this.store.Find(args.RequestId);

                    if (provision != null)
                    {
                        if (this.monitoring != null && this.monitoring.ContainsKey(provision.RequestId))
                        {
                            data = this.monitoring[provision.RequestId];

                            // Elapsed is measured from when monitoring began for the request up to
                            // the moment the resource became active.
                            data.Elapsed = DateTime.Now - data.TimeStamp;
                            data.Action = ProvisionMonitoringAction.Active;
                        }
                    }
                }

                // Monitoring data is sent outside synchLock so that a slow monitoring service does
                // not hold up store access.
                if (data != null)
                {
                    SendMonitoringData(data);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error while processing resource connection for uri : " + args.ResourceUri, ex);
            }
        }

        /// <summary>
        /// Sends back the results of the provisioning operation.
        /// </summary>
        /// <remarks>
        /// Saving to the store is done before sending back the response
        /// so that even if we loss the result of the operation we can still
        /// use the items previously instantiated by rebooting the server if
        /// the connection has been interrupted.
        /// </remarks>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Provisioning event arguments.</param>
        private void OnProvisionProcessed(Object sender, ProvisionEventArgs args)
        {
            try
            {
                Message result = null;
                ProvisionData data = GetProvisionData(args.Request.RequestId);
                if (data != null)
                {
                    result = new ProvisionResponseMessage(
                        data.Service,
                        args.Response);
                }
                else
                {
                    result = ErrorMessage.CreateErrorMessage(
                        "Provision request not found.");
                } 

                // If the request is not in the store, data is null, so this line throws and the
                // prepared error message is never sent; the catch only logs it. An external client
                // gives its bare address, not a node URI: it reads the outcome with QueryRequest.
                if (Uri.IsWellFormedUriString(data.NodeUri, UriKind.Absolute))
                {
                    MessageDispatcher.SendMessage(
                        Container.NodeInfo.Uri,
                        data.NodeUri,
                        result);
                }
            }
            catch (Exception ex)
            {
                logger.Error("Cannot send provisionig message response.", ex);
            }
            finally
            {
                // The stored response is updated whether or not the reply was sent, so
                // QueryRequests can still return it.
                try
                {
                    UpdateProvisionData(args.Response);
                }
                catch (Exception ex)
                {
                    logger.Error("Cannot remove outgoing provisioing request.", ex);
                }
            }
        }

        #endregion Event handlers

        #region Message handling helper methods

        /// <summary>
        /// Gets the provision request held by the storage target.
        /// </summary>
        /// <param name="requestId">The identifier of the request to be retrieved.</param>
        /// <returns>The provision data object. <c>Null</c> if no data match the provided identifier.</returns>
        private ProvisionData GetProvisionData(string requestId)
        {
            lock (this.synchLock)
            {
                return this.store.Find(requestId);
            }
        }

        /// <summary>
        /// Puts a provision request in the storage target.
        /// </summary>
        /// <param name="request">The provision request.</param>
        /// <param name="nodeUri">Uri of the node requesting the provisiong.</param>
        /// <param name="serviceName">Service requesting the provisioing.</param>
        private void AddProvisionData(ProvisionRequest request, string nodeUri, string serviceName)
        {
            lock (this.synchLock)
            {
                ProvisionData data = new ProvisionData(request);

                if (IsMonitorable)
                {
                    BeginMonitoring(data);
                }

                data.NodeUri = nodeUri;
                data.Service = serviceName;

                bool result = this.store.Add(data);

                if (result == false)
                {
                    throw new InvalidOperationException(
                        string.Format("Provision request: {0} already in store.", request.RequestId));
                }
            }
        }

        /// <summary>
        /// Removes the provision request stored in the storage target.
        /// </summary>
        /// <param name="requestId"></param>
        private void RemoveProvisionData(string requestId)
        {
            lock (this.synchLock)
            {
                this.store.Remove(requestId);
            }
        }

        /// <summary>
        /// Updates the storage target responsed to the provisioning request.
        /// </summary>
        /// <param name="response"></param>
        private void UpdateProvisionData(ProvisionResponse response)
        {
            lock (this.synchLock)
            {
                ProvisionData data = this.store.Find(response.RequestId);

                if (data != null)
                {
                    // The record is rebuilt from the stored request plus the new response, and the
                    // node and service it came from are carried over.
                    ProvisionData newData = new ProvisionData(data.GetRequest(), response);

                    newData.NodeUri = data.NodeUri;
                    newData.Service = data.Service;

                    this.store.Update(newData);
                }
            }
        }

        #endregion Message handling helper methods
        #region Message handling query methods

        /// <summary>
        /// Returns information about the pools that match the given collection of
        /// identifiers.
        /// </summary>
        /// <param name="identifiers">Pool identifiers.</param>
        /// <returns>Information about pools.</returns>
        private ICollection<ResourcePoolView> QueryPools(string[] identifiers)
        {
            List<ResourcePoolView> result = new List<ResourcePoolView>();

            lock (this.synchLock)
            {
                // if identifiers is null, return all the pools
                foreach (IResourcePool pool in poolManager.ResourcePools)
                {
                    if (identifiers == null)
                    {
                        result.Add(pool.PoolDescription);
                    }
                    else
                    {
                        for (int i = 0; i < identifiers.Length; i++)
                        {
                            string id = identifiers[i];

                            // Uses an ordinal, case-sensitive match; each pool is added at most
                            // once even if its name appears more than once in the list.
                            if (String.Compare(pool.Name, id) == 0)
                            {
                                result.Add(pool.PoolDescription);
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the responses to all provisoning request that are currently
        /// managed by this service.
        /// </summary>
        /// <param name="identifiers">Identifiers of the provision request.</param>
        /// <returns>The provision responses that match the given identifiers.</returns>
        private ICollection<ProvisionResponse> QueryRequests(string[] identifiers)
        {
            IList<ProvisionData> requests;

            lock (this.synchLock)
            {
                // A null status filter returns every stored request.
                if (identifiers == null)
                {
                    requests = this.store.Find((ProvisionRequestStatus?)null);
                }
                else
                {
                    requests = new List<ProvisionData>();

                    for (int i = 0; i < identifiers.Length; i++)
                    {
                        ProvisionData data = this.store.Find(identifiers[i]);
                        // Unknown Ids add null entries, so the results keep the same order as
                        // identifiers and i2 can find the matching Id for each one.
                        requests.Add(data);
                    }
                }
            }

            // i2 only indexes identifiers when an entry is null, which can only happen when
            // identifiers is not null.
            int i2 = 0;
            IList<ProvisionResponse> responses = new List<ProvisionResponse>();

            foreach (ProvisionData data in requests)
            {
                ProvisionResponse response = null;

                if (data != null)
                {
                    response = data.GetResponse();
                }
                else
                {
                    response = new ProvisionResponse(
                        identifiers[i2], ProvisionFailure.RequestNotFound, new Exception("Provision request not found."));
                }

                responses.Add(response);
                i2++;
            }

            return responses;
        }

        /// <summary>
        /// Retrieve the currently active resource that matches the given identifier.
        /// </summary>
        /// <param name="identifiers">Identifiers of resources.</param>
        /// <returns>List of resources.</returns>
        private ICollection<ResourcePoolItemView> QueryResources(string[] identifiers, string[] poolNames = null)
        {
            List<ResourcePoolItem> items = new List<ResourcePoolItem>();

            lock (this.synchLock)
            {
                if (identifiers == null)
                {
                    foreach (IResourcePool pool in poolManager.ResourcePools)
                    {
                        if (poolNames != null && Array.IndexOf(poolNames, pool.Name) < 0)
                        {
                            continue;
                        }
                        IList<ResourcePoolItem> item = pool.List();
                        items.AddRange(item);
                    }
                }
                else
                {
                    foreach (IResourcePool pool in poolManager.ResourcePools)
                    {
                        IList<ResourcePoolItem> activeResources = pool.List();

                        foreach (ResourcePoolItem item in activeResources)
                        {
                            for (int i = 0; i < identifiers.Length; i++)
                            {
                                // An item is added once for every time its Id appears in
                                // identifiers, so duplicate Ids give duplicate views.
                                if (String.Compare(identifiers[i], item.Id) == 0)
                                {
                                    items.Add(item);
                                }
                            }
                        }
                    }
                }
            }

            IList<ResourcePoolItemView> result = new List<ResourcePoolItemView>();

            foreach (ResourcePoolItem item in items)
            {
                ResourcePoolItemView view = new ResourcePoolItemView(
                    item.Id,
                    item.Name,
                    item.StartTime,
                    item.State,
                    item.IndexServer);

                result.Add(view);
            }

            return result;
        }

        protected virtual void InitMonitoring()
        {
            if (IsMonitorable)
            {
                monitoring = new Dictionary<string, ProvisionMonitoringData>();
            }
        }

        protected virtual void BeginMonitoring(ProvisionData data)
        {
            if (IsMonitorable)
            {
                // Monitoring data is created when the request is stored, before provisioning
                // starts; its TimeStamp is the start point for Elapsed later.
                ProvisionMonitoringData value = new ProvisionMonitoringData(Container.NodeInfo.Uri, Name);

                value.RequestId = data.RequestId;
                value.Requested = data.RequestedResources;
                value.Provisioned = data.ResourcesProvisioned;
                value.Pool = data.Pool;
                value.Action = ProvisionMonitoringAction.Provision;

                lock (synchLock)
                {
                    // Dictionary.Add throws for a RequestId that is already being monitored;
                    // AddProvisionData calls this before store.Add, so a duplicate request fails
                    // here first.
                    monitoring.Add(data.RequestId, value);
                }

                SendMonitoringData(value);
            }
        }

        protected virtual void EndMonitoring(ProvisionData data)
        {
            ProvisionMonitoringData value = null;

            lock (synchLock)
            {
                // monitoring is null when IsMonitorable was false at start-up, so this method then
                // throws.
                if (monitoring.ContainsKey(data.RequestId))
                {
                    value = monitoring[data.RequestId];
                    value.Elapsed = DateTime.Now - value.TimeStamp;
                    value.Action = ProvisionMonitoringAction.Release;
                    monitoring.Remove(data.RequestId);
                }
                else
                {
                    ServiceBase.logger.Warn("Monitoring data cache does not contain data for request id: " + data.RequestId);
                }
            }

            if (value != null)
            {
                SendMonitoringData(value);
            }
        }

        /// <summary>
        /// Failures to reach the monitoring service are logged as warnings and never passed to the
        /// caller.
        /// </summary>
        private void SendMonitoringData(ProvisionMonitoringData data)
        {
            if (IsMonitorable)
            {
                if (Container.IsServiceAvailable("MonitoringService"))
                {
                    try
                    {
                        MonitoringDataMessage message = new MonitoringDataMessage(data);
                        // Sent to this node's own Uri, where MonitoringService is expected to be
                        // installed.
                        Message response = Valdero.MessageDispatcher.SendMessage(Container.NodeInfo.Uri, Container.NodeInfo.Uri, message);

                        ErrorMessage error = response as ErrorMessage;

                        if (error != null)
                        {
                            throw error.Cause;
                        }
                    }
                    catch (Exception ex)
                    {
                        ServiceBase.logger.Warn("Error while contacting the MonitoringService for reporting request id: " + data.RequestId, ex);
                    }
                }
                else
                {
                    ServiceBase.logger.Warn("Monitoring Service is not installed.");
                }
            }
        }

        protected virtual void StopMonitoring()
        {
            // Afterwards monitoring is null, so BeginMonitoring throws if IsMonitorable is still
            // true.
            if (IsMonitorable)
            {
                monitoring.Clear();
                monitoring = null;
            }
        }

        #endregion
    }
}
