namespace Valdero.Runtime.Provisioning
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Threading;

	using Valdero;
	using Valdero.Provisioning;

	/// <summary>
	/// This class extends the <see cref="ProvisionEventSource"/> providing all the required
	/// methods for resource provisioning implementations.
	/// </summary>
	public abstract class ResourcePoolManagerBase : 
		ProvisionEventSource,
		IResourcePoolManager, IProvisionEventSource
	{
		#region Constructor(s)

		/// <summary>
		/// Creates a new instance of the <see cref="ResourcePoolManagerBase"/> class.
		/// </summary>
		public ResourcePoolManagerBase()
		{
		}
		#endregion

        #region Methods
        
        /// <summary>
		/// This method is called whenever a new configuration is loaded by the container
		/// hosting this manager.
		/// </summary>
		/// <param name="properties">The new configuration values.</param>
		public virtual void Init(IDictionary<string,string> properties)
		{
			// index service parameters
			string indexUri = properties["IndexServerUri"];

			// node parameters
			string nodeIp = properties["ContainerIP"];
			string nodePort = properties["ContainerPort"];

			// initialize singular pools
			foreach (IResourcePool pool in this.pools)
			{
				// pool.Init runs before the container, index and manager values are set, so the
				// pool cannot rely on them during Init.
				pool.Init(properties);
				pool.ContainerIP = nodeIp;
				pool.ContainerPort = nodePort;
				pool.IndexServerUri = indexUri;
				pool.PoolManager = this;
                // The handlers are removed before they are added, so a second Init leaves each
                // event handled once.
                pool.ProvisionCompleted -= new EventHandler<ProvisionEventArgs>(this.OnProvisionCompleted);
                pool.ProvisionFailed -= new EventHandler<ProvisionEventArgs>(this.OnProvisionFailed);
                pool.ProvisionCompleted += new EventHandler<ProvisionEventArgs>(this.OnProvisionCompleted);
				pool.ProvisionFailed += new EventHandler<ProvisionEventArgs>(this.OnProvisionFailed);
			}

			// copy properties for all pools
			foreach (KeyValuePair<string, string> property in properties)
			{
				// A second Init replaces the values of the first.
				this.metadata[property.Key] = property.Value;
			}

			// initialize asynchronous provision threads
			this.threadPool = new CustomThreadPool(1, 5);
			
		}

		/// <summary>
		/// This method is called whenever the service running this manager needs to be
		/// shut down.
		/// </summary>
		public virtual void Shutdown()
		{
			// shut down all pools
			foreach (IResourcePool pool in this.pools)
			{
				try
				{
					pool.Terminate();
				}
				catch (Exception e)
				{
					logger.Error("Cannot terminate pool: " + pool.Name, e);
				}
			}

			// stop provision threads
			try
			{
				this.threadPool.StopAll();
			}
			catch (Exception e)
			{
				logger.Error("Cannot shut down thread pool.", e);
			}
		}

		/// <summary>
		/// This method is called whenever a provision reqeust is delivered to the provisioning
		/// service for managing the correct acquisition of new resources for the Valdero cloud.
		/// This method analyzes the request and forwards it to the correct pool for provisioning
		/// depending on the request requirements. In case the provision request is handled in
		/// non-synchronous mode on the pool level this method returns as soon as the request has
		/// been successfully enqueued for provisioning and the resource pool is being asked to 
		/// fulfill it.
		/// </summary>
		/// <param name="request">the request from the </param>
		public virtual void Provision(ProvisionRequest request)
		{
			if (this.pools.Count == 0)
			{
				// With no pools, the failure is reported through FireProvisionEvent, which always
				// throws for a Failed response, so this call throws to the caller.
				this.FireProvisionEvent(request, new ProvisionResponse(request.RequestId, ProvisionFailure.Error, new Exception("There is no resource pool.")));
			}
			else
			{
				IResourcePool pool = this.GetPool(request);
                if (pool == null)
				{
					logger.Error(string.Format("[{0}, {1}] - There is no available pool to serve the request.", request.Pool == null ? "Pool:Any" : request.Pool, request.RequestId), null);
				}
				else
				{
					try
					{
						// try to provision some new resources using the asynch. provision
						ThreadCallback provision = new ThreadCallback(this.AsynchProvision);
						// Provisioning runs on the thread pool, and this call returns as soon as
						// the work is queued.
						this.threadPool.Queue(provision, this.OnTaskCompleted, this.OnTaskError, pool, request);
					}
					catch (Exception e)
					{
						// if the thread cannot be started then notify a provision fault with
						// a given reason.
						logger.Error(string.Format("[{0}, {1}] - Error while provisioning request.", pool.Name, request.RequestId), e);
						ThreadCallback fire = new ThreadCallback(this.AsynchFireProvisionEvent);
						// When queuing fails, the failure is reported through the same thread
						// pool, so the failure event is also asynchronous.
						this.threadPool.Queue(fire, this.OnTaskCompleted, this.OnTaskError, request, new ProvisionResponse(request.RequestId, ProvisionFailure.External, e));
					}
                    
				}
			}
		}

		/// <summary>
		/// This method is called whenever a resource release request is dispatched to the
		/// provisioning service. The method discriminates on resources which do know how to
		/// release themselves and resources, such as cloud resources, which should be 
		/// terminated explicitly. The provisioning service hosting this pool manager provides
		/// in the release request also the identifier of the request with which the resources
		/// have been allocated.
		/// </summary>
		/// <param name="resources"></param>
		public virtual void Release(IList<string> resources)
		{
			if (this.pools.Count == 0)
			{
				throw new ArgumentOutOfRangeException("There is no resource pool available!");
			}

			// NOTE we should create a map bindings every resource to its pool.
			Dictionary<IResourcePool, List<string>> map = new Dictionary<IResourcePool, List<string>>();

			// associate resources ids to resource pools
			foreach (string resourceId in resources)
			{
                // if the map doesn't contain it means that there is no resource allocated to this identifier
				if (this.resourceMapping.ContainsKey(resourceId) == true)
				{
					// Identifiers with no recorded pool are only logged and skipped, so they are
					// never released.
					IResourcePool pool = this.resourceMapping[resourceId];

					if (map.ContainsKey(pool) == false)
					{
						map[pool] = new List<string>();
					}

					map[pool].Add(resourceId);
				}
                else
                {
                    logger.Debug("Can't find resource {0} in any pool....", resourceId);
                    logger.Debug("resourceMapping size {0}", resourceMapping.Count);
                }
			}

			// NOTE this does not provide a fault handling mechanism since a resource pool 
			// is allowed to not to be attached to a provisioning service

			// call the resource pool for releasing its resources.
			foreach (IResourcePool pool in map.Keys)
			{
				// Each pool is called once with all of its own identifiers grouped together.
				pool.Release(map[pool], false);
			}
		}

		/// <summary>
		/// This method is used by resource pools wishing to notify an asynchronous availability
		/// of resource for a given provision request.
		/// </summary>
		/// <param name="requestId">The identifier of the requestin answer to which the nodes are active.</param>
		/// <param name="resourceUri">The connection URI to the resource.</param>
		internal void FireResourceActiveEvent(string requestId, string resourceUri)
		{
			if (this.ResourceActive != null)
			{
				try
				{
					this.ResourceActive(this, new ResourceActiveEventArgs(requestId, resourceUri));
				}
				catch (Exception e)
				{
					logger.Error("Error on ResourceActive event: " + e.Message, e);
				}
			}
		}
		
		/// <summary>
		/// This method is used by the strategies to ping the nodes registered with provision requests
		/// for which the pool supports the asynchronous mode.
		/// </summary>
		/// <param name="parameters">An array containing the following parameters: A requestId, a resource pool, the name of the nodes, the timeout.</param>
		protected void AsynchPing(params object[] parameters)
		{
			// The order of the parameters must match the Queue call in OnProvisionCompleted:
			// request id, pool, names, then timeout.
			string requestId = (string)parameters[0];
			IResourcePool pool = (IResourcePool)parameters[1];
			string[] names = (string[])parameters[2];
			TimeSpan timeout = (TimeSpan)parameters[3];

			TimeSpan elapsed = new TimeSpan(0, 0, 0);
			List<string> pinged = new List<string>();
			
			// loop until all the nodes are active or the timeout expires
			while (true)
			{
				foreach (string name in names)
				{
					string uri = pool.PingResource(name);
					
					if (!string.IsNullOrEmpty(uri))
					{
						// The event fires once for each node, on its first answer.
						if (pinged.Contains(name) == false)
						{
							FireResourceActiveEvent(requestId, uri);
							pinged.Add(name);
						}
					}
				}

				if (pinged.Count < names.Length)
				{
					// sleep 30 seconds
					Thread.Sleep(30000);
					// Time is counted in 30-second steps and does not include the ping time. With
					// a 10-minute timeout the loop stops once 10.5 minutes have been counted,
					// after 21 sleeps.
					elapsed = elapsed.Add(new TimeSpan(0, 0, 30));

					if (elapsed > timeout)
					{
						break;
					}
				}
				else
				{
					break;
				}
			}

			if (pinged.Count != names.Length)
			{
				List<string> left = new List<string>();

				foreach (string name in names)
				{
					if (pinged.Contains(name) == false)
					{
						left.Add(name);
					}
				}

				// Nodes that never answered are released through the resource mapping.
				this.Release(left);
			}
		}

		/// <summary>
		/// This method is called by the provision manager to asynchronously perform a resource
		/// provision.
		/// </summary>
		/// <param name="parameters">the parameters to be used for provisioning resources.</param>
		protected void AsynchProvision(params object[] parameters)
		{
			try{
                // NOTE: Parameters are the IResourcePool and the Request
                IResourcePool aResourcepool = (IResourcePool)parameters[0];
                // The order of the parameters must match the Queue call in Provision: pool, then
                // request.
                Valdero.Provisioning.ProvisionRequest aProvisionRequest = (Valdero.Provisioning.ProvisionRequest)parameters[1];
                //provisioning Machine instance part I:
                List<Valdero.PAL.Management.Model.Machine> machines = ProvisionMachine.ProvisioningMachine(aResourcepool, aProvisionRequest);
                //config installation of Machines part II:
                string loc = @"C:\Program Files (x86)\Manjrasoft\Valdero.4.0\Runtime\Repository\Loader";
                // A new configuration is made for each request, so installs for different requests
                // do not share state.
                Valdero.ConfigurationBase configuration = new Valdero.ConfigurationBase();
                //installation of machines: Instance part III:
                ProvisionMachine.InstallMachines(machines, aResourcepool, configuration, loc);
                //number of machines installed:
                logger.Info("ResourcePoolManagerBase:Machines provisioned and installed:");
                int indusm=0;
                foreach (Valdero.PAL.Management.Model.Machine machinesummary in machines) {
                    indusm++;
                    logger.Info("machine"+indusm+":"+machinesummary.ToString());
                }                

			}catch(Exception e)
            {
                 logger.Error("Error while provisioning request." + e.Message, e);
                 // This rethrow resets the stack trace, but the exception is still passed to the
                 // thread pool's error handler.
                 throw e;
            }
		}

		/// <summary>
		/// This method is used as a parameter for starting a thread in the <see cref="Provision"/>
		/// method when the fulfillment of a provisioning request is being seriously be failed.
		/// </summary>
		/// <param name="parameters">The object values
		/// <list type="bullet">
		///		<term>1</term>
		///		<description>The the provision request.</description>
		///	</list>
		///	<list type="bullet">
		///		<term>2</term>
		///		<description>The the provision response.</description>
		///	</list>
		///	</param>
		protected void AsynchFireProvisionEvent(params object[] parameters)
		{
			// The order of the parameters must match the Queue call in Provision: request, then
			// response.
			ProvisionRequest request = (ProvisionRequest)parameters[0];
			ProvisionResponse response = (ProvisionResponse)parameters[1];
			this.FireProvisionEvent(request, response);
		}

		/// <summary>
		/// This method is called whenever a resource pool is able to fulfill provision request.
		/// This method is the one responsible of notifying the strategy for the resource availability.
		/// In case the pool supports asynchronous notification of resource availability the threading 
		/// subsystem will be used for notifying the master node of the active resource URI.
		/// </summary>
		/// <param name="sender">The resource pool notifying the information.</param>
		/// <param name="args">a <see cref="ProvisionEventArgs"/> containing request and response information.</param>
		protected void OnProvisionCompleted(object sender, ProvisionEventArgs args)
		{
			// 1. update resource/pool list
			IResourcePool pool = (IResourcePool)sender;
			string[] resourceIds = args.Response.Resources;

			foreach (string resourceId in resourceIds)
			{
				if (string.IsNullOrEmpty(resourceId) == false)
				{
                    logger.Info("ResourcePoolManagerBase:OnProvisionCompleted:Associating resource "+resourceId+" to pool "+pool);
					// A released identifier that the pool hands out again maps to its pool anew.
					this.resourceMapping[resourceId] = pool;
				}
			}

			// 2. if the pool supports asynch. notification we need to allocate a thread ping
			if (pool.SupportPushMode)
			{
				// We ping until the timeout expires.
				TimeSpan timeout = new TimeSpan(0,10,0);

				// We start the thread pinging nodes (and waiting for activation)
				ThreadCallback ping = new ThreadCallback(this.AsynchPing);
                // The ping gets the full identifier array, empty entries included. An empty entry
                // is never counted as pinged, so it keeps the loop running until the timeout.
                this.threadPool.Queue(ping, args.Request.RequestId, pool, resourceIds, timeout);
			}

			// 3. notify the provisioning service
			this.FireProvisionEvent(args.Request, args.Response);
		}

		/// <summary>
		/// This method is called whenever a resource pool is not able to properly manage
		/// a provision request.
		/// </summary>
		/// <param name="sender">The resource pool notifying the information.</param>
		/// <param name="args">a <see cref="ProvisionEventArgs"/> containing request and response information.</param>
		protected void OnProvisionFailed(object sender, ProvisionEventArgs args)
		{
			// Failures are passed on unchanged, and FireProvisionEvent throws for a Failed status.
			this.FireProvisionEvent(args.Request, args.Response);
		}

		/// <summary>
		/// This method is called when a task thread has been successfully completed and the
		/// the exit handler has been fired.
		/// </summary>
		/// <param name="sender">The task handler collecting the fired event.</param>
		/// <param name="args">The arguments from the thread control structure (start, end, return value)</param>
		protected virtual void OnTaskCompleted(object sender, ThreadTaskEventArgs args)
		{
		}

		/// <summary>
		/// This method is called when a task thread has caused an exception.
		/// </summary>
		/// <param name="sender">The task handler collecting the fired event.</param>
		/// <param name="args">The arguments from the thread control structure (start, end, return value)</param>
		protected virtual void OnTaskError(object sender, ThreadTaskEventArgs args)
		{
		}

		/// <summary>
		/// This method returns the pool specified in the request given. If there is no such a 
		/// pool the default pool is selected if available. The default pool supported in the
		/// base implementation of this class is the first pool defined.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <returns>An <see cref="IResourcePool"/> instance or null if no pool exists in the manager.</returns>
		protected virtual IResourcePool GetPool(ProvisionRequest request)
		{
			// A null pool name never matches, so the default pool is used.
			string requestPool = request.Pool;
			IResourcePool pool = null;

			foreach (IResourcePool availablePool in this.pools)
			{
				if (availablePool.Name.Equals(requestPool))
				{
					pool = availablePool;
					break;
				}
			}

			if (pool == null)
			{
				pool = this.GetDefaultPool();
			}

			return pool; 
		}

		/// <summary>
		/// This method returns the pool selected as default when no pool has been wisely selected.
		/// If no pool is present within this manager null is returned.
		/// </summary>
		/// <returns>an <see cref="IResourcePool"/> object or null if no pool exists.</returns>
		protected virtual IResourcePool GetDefaultPool()
		{
			IResourcePool pool = null;

			if (this.pools.Count > 0)
			{
				pool = this.pools[0];
			}

			return pool;
		}
		#endregion

        /// <summary>
        /// The set of resource pools served by this provision service manager.
        /// </summary>
        public List<IResourcePool> ResourcePools
        {
            get
            {
                // This returns the live list, so changes made by callers affect the pools used by
                // the manager.
                return this.pools;
            }
        }
		#region Events
		
        /// <summary>
		/// This event allows the provisioning service to be informed about the availability
		/// of new resource as a consequence of a request which has been provisioned in
		/// an asynchronous mode.
		/// </summary>
		public event EventHandler<ResourceActiveEventArgs> ResourceActive;

        #endregion

        #region IProvisionEventSource Members

        IDictionary<string, string> IProvisionEventSource.Metadata
        {
            get { return this.Metadata; }
        }
        #endregion

        #region Protected Fields

        /// <summary>
		/// A mapping containing information about the resoutrce allocated to each pool.
		/// This way in case of release the provision manager is able to quickly identify
		/// the set of nodes to be released by mapping the node identifier to the pool
		/// which has provisioned it.
		/// </summary>
		private ConcurrentDictionary<string, IResourcePool> resourceMapping = new ConcurrentDictionary<string, IResourcePool>();
		/// <summary>
		/// The thread pool for executing asynchronous tasks.
		/// </summary>
		protected CustomThreadPool threadPool;
		/// <summary>
		/// The set of resource pools served by this provision service manager.
		/// </summary>
		private List<IResourcePool> pools = new List<IResourcePool>();

        #endregion
	}
}
