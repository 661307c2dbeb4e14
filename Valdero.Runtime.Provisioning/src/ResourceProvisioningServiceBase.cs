using System;

namespace Valdero.Runtime.Provisioning
{
    using Valdero.Entity;

	using Valdero.Provisioning;


	/// <summary>
	/// This class provides a common foundation for all the services which deal with resource
	/// provisioning requests. 
    /// </summary>
    /// <remarks>
    /// Because the management of such requests may be aggregated in several ways depending
    /// on the context in which this service is used. e.g. a provisioning service may not
    /// be able to accept different types of resources which should be provisioned together to
    /// serve a single request. On the other hand an enterprise may need sophisticated monitoring
    /// of resource usage which is beyond the capabilities of this base class.
    /// this class, therefore, provides a common set of messages that such concrete services may
    /// manage accordingly.
    /// </remarks>
    public abstract class ResourceProvisioningServiceBase : ServiceBase
	{
		#region Constructor(s)

		/// <summary>
		/// Creates a new instance of the <see cref="ResourceProvisioningServiceBase"/> class.
		/// </summary>
		protected ResourceProvisioningServiceBase()
		{
		}

		#endregion

		#region ServiceBase Methods
        
        /// <summary>
		/// This method is called whenever this service is contained when a client invokes
		/// this service to run a certain operation.
		/// </summary>
		/// <param name="input">input data of the invoked operation.</param>
        /// <returns>A <see cref="Message"/> containing the service response.</returns>
        public override Message HandleMessage(Message input)
		{
			Message result = base.HandleMessage(input);
			
            if (result == null)
			{
                if (input is ProvisionMessage)
				{
					result = this.ProcessMessage(input as ProvisionMessage);
				}
				else
				{
					// Only ProvisionMessage types reach ProcessMessage. Anything else that the
					// base class did not handle gets an error reply.
					result = new ErrorMessage(this.Name, input.SourceService, "Message type unknwon: " + input.GetType().FullName);
				}
			}

			return result;
		}

		/// <summary>
		/// This method is called whenever a client invokes this service the first time
		/// in order to create a service client capable of interacting the service.
		/// </summary>
		/// <param name="message">The message sent for creating the client.</param>
		/// <returns>an <see cref="IServiceClient"/> object used for communicating with this service.</returns>
		protected override IServiceClient CreateClient(ClientMessage message)
		{
			DefaultProvisioningClient client = new DefaultProvisioningClient(message.ClientName, this.Name, Container.NodeInfo.Uri);
            return client;
		}

		/// <summary>
		/// This method manages all the messages collected withing the 
		/// <see cref="ProvisionMessage"/> class. The message is compared against the
		/// set of existing messages and processed accordingly.
		/// </summary>
		/// <param name="input">the message to be processed</param>
        /// <returns></returns>
        protected virtual Message ProcessMessage(ProvisionMessage input)
		{
			// An unrecognised ProvisionMessage subtype gets an EmptyMessage, not an error.
			Message result = new EmptyMessage();

			if (input is ProvisionRequestMessage)
			{
				result = this.HandleProvisionRequestMessage(input as ProvisionRequestMessage);
			}
			else if (input is ReleaseRequestMessage)
			{
				result = this.HandleReleaseRequestMessage(input as ReleaseRequestMessage);
			}
			else if (input is ProvisionQueryMessage)
			{
				result = this.HandleProvisionQueryMessage(input as ProvisionQueryMessage);
			}

			return result;
		}

		#endregion

		#region Message Handling Methods

		/// <summary>
		/// This method is called whenever this service receives a {@link ProvisionRequestMessage}
		/// asking to allocates a certain number of resources; the message is parsed and processed
		/// according to the internal rules.
		/// </summary>
		/// <param name="input">The messge containing the request.</param>
        /// <returns></returns>
        protected abstract Message HandleProvisionRequestMessage(ProvisionRequestMessage input);

		/// <summary>
		/// This method is called whenever the service receives an explicti release request
		/// by clients. Generally resources are released by the provisioning service in 
		/// possession of the remote resources themselves via a {@link CloseConnectionMessage}
		/// message which is intercepted by the <see cref="DefaultProvisioningClient"/> class.
		/// </summary>
        /// <param name="input">The <see cref="ReleaseRequestMessage"/> that contains information
        /// for closing a remote connection.</param>
		protected abstract Message HandleReleaseRequestMessage(ReleaseRequestMessage input);
		
        /// <summary>
		/// This method is called whenever this service is explicitly asked, by clients, to
		/// query the status of a provision request.
		/// </summary>
        /// <param name="input">The <see cref="ProvisionQueryMessage"/> containing the requestId 
        /// about which the client asks information.</param>
        /// <returns></returns>
        protected abstract Message HandleProvisionQueryMessage(ProvisionQueryMessage input);

		#endregion

        #region Nested Status Methods
        
        /// <summary>
		/// This method is called whenever a service requests dynamic deep termination. In such a case
		/// the service manager must consider this service available for being shut down and must
		/// call the subclass in order to perform a deep termination.
		/// </summary>
        /// <returns><b>true</b> if deep termination is allowed, otherwise <b>false</b>.</returns>
		protected override bool DoContinue()
		{
			// Returning false keeps the service from being resumed.
			return false;
		}

		/// <summary>
		/// This method is called whenever the service is requested for pausing its execution.
		/// Pauses can be requested from clients in terms of a dynamic service deep termination
		/// when there is no further activity on the node and the resource is serving requests
		/// for nothing.
		/// </summary>
        /// <returns><b>true</b> if this service is pausable, otherwise <b>false</b>.</returns>
		protected override bool DoPause()
		{
			// Returning false means this service can never be paused.
			return false;
		}

        /// <summary>
 		/// This method is called whenever the service is requested for starting its execution.
		/// </summary>
        /// <returns>If the service start, otherwise <b>false</b>.</returns>
		protected override bool DoStart()
		{
			return true;
		}

		/// <summary>
		/// This method is called whenever the service is requested for stopping its execution.
		/// </summary>
		/// <returns>If the service has been stopped (always true for this class.</returns>
		protected override bool DoStop()
		{
			return true;
		}
        
        #endregion
    }
}
