using System;
using System.Collections;
using System.Collections.Generic;

namespace Valdero.Runtime.Provisioning
{
	using Valdero;
	using Valdero.Provisioning;

    /// <summary>
    /// This class extends the <see cref="ResourcePoolManagerBase"/> by associating a 
	/// provision strategy on multiple resource pools.
	/// </summary>
	public class ResourcePoolManager : ResourcePoolManagerBase
	{
		#region  Properties
		
        /// <summary>
		/// Gets or sets the current strategy used for selected the pool in charge of
		/// handling a request.
		/// </summary>
		public IProvisionStrategy Strategy
		{
			get
			{
				return this.strategy;
			}
			set
			{
				this.strategy = value;
			}
		}

        #endregion

        #region Methods
        
        /// <summary>
		/// This method is called whenever a new configuration is loaded by the container
		/// hosting this manager.
		/// </summary>
		/// <param name="properties">The new configuration values.</param>
		public override void Init(IDictionary<string,string> properties)
		{
			base.Init(properties);

			if (this.strategy == null)
			{
				logger.Warn("Provisioning strategy not selected, running with DefaultProvisionStrategy.");
				// The warning names DefaultProvisionStrategy, but the instance created here is
				// OrderProvisionStrategy.
				this.strategy = new OrderProvisionStrategy();
			}

			// The strategy is initialized after base.Init, so the pools are already set up when it
			// starts.
			this.strategy.Init(properties);
		}

		/// <summary>
		/// This method is called whenever the service running this manager needs to be
		/// shut down.
		/// </summary>
		public override void Shutdown()
		{
			try
			{
				// A failing strategy is logged and does not stop the pools and threads from
				// shutting down.
				this.strategy.Shutdown();
			}
			catch (Exception e)
			{
				logger.Error("Error while shutting down the strategy.", e);
			}

			base.Shutdown();
		}

		/// <summary>
		/// This method is called when the pool manager must select the resource pool which can
		/// answer a provision request. The selection is delegated to the current strategy.
		/// </summary>
		/// <param name="request">The request about which the specific pool should be found.</param>
		/// <returns>A <see cref="IResourcePool"/> wihtin the list of available pools.</returns>
		protected override IResourcePool GetPool(ProvisionRequest request)
		{
            logger.Info("ResourcePoolManager:GetPool:ResourcePools size1:" + this.ResourcePools.Count);
            logger.Info("ResourcePoolManager:GetPool:strategy:" + this.strategy.GetType());
            // Select may return null, and Provision logs that case without firing any event.
            IResourcePool pool = this.strategy.Select(this.ResourcePools, request);
            logger.Info("ResourcePoolManager:GetPool:Chosen:" + pool);
            logger.Info("ResourcePoolManager:GetPool:ResourcePools size2:" + this.ResourcePools.Count);
            return pool;
		}

		/// <summary>
		/// This method is called whenever a resource pool calls for fulfillment of a provision request.
		/// </summary>
		/// <param name="request">the provision request being dealt with.</param>
		/// <param name="response">the fulfillment information sent by the resource pool.</param>
		protected override void FireProvisionEvent(ProvisionRequest request, ProvisionResponse response)
		{
			// This call synchronizes the provision manager and the strategy available state
			// before to fire the completion event to the provisioning service.

			try
			{
				// The strategy must see the response before listeners do. Its failure is logged so
				// that the event still fires.
				this.strategy.Update(response);
			}
			catch (Exception e)
			{
				logger.Error("ResourcePoolManager:FireProvisionEvent:Error while updating the strategy for response to request: " + response.RequestId, e);
			}

			base.FireProvisionEvent(request, response);
		}

		#endregion

        #region Private Fields
        
        /// <summary>
		/// A reference to the strategy used for selecting the pool upon which
		/// applying the provision request.
		/// </summary>
		private IProvisionStrategy strategy;

        #endregion
    }
}
