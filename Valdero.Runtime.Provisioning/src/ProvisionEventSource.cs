using System;
using System.Collections;
using System.Collections.Generic;

namespace Valdero.Runtime.Provisioning
{
	using Valdero.Provisioning;

	/// <summary>
	/// Concrete implementaiton of <see cref="IProvisionEventSource"/> that provides all the methods
	/// for fire events and interact with other entities.
	/// </summary>
	public class ProvisionEventSource : MetadataContainer, 
        IProvisionEventSource
    {
        #region Constructor

        /// <summary>
		/// Creates a new instance of the <see cref="ProvisionEventSource"/> class.
		/// </summary>
		public ProvisionEventSource()
            : base(null)
		{
		}

        #endregion

        #region Events

        /// <summary>
        /// Raised only for responses whose status is Fulfilled.
        /// </summary>
        public event EventHandler<ProvisionEventArgs> ProvisionCompleted;
        
        /// <summary>
        /// Raised only for responses whose status is Failed.
        /// </summary>
        public event EventHandler<ProvisionEventArgs> ProvisionFailed;

        #endregion

		/// <summary>
		/// This method is used for firing a provision event.
		/// </summary>
		/// <param name="request">the provision request being dealt with.</param>
		/// <param name="response">the result of the fulfillment of the resource provisioning request.</param>
        protected virtual void FireProvisionEvent(ProvisionRequest request, ProvisionResponse response)
		{
			// Every status other than Fulfilled ends in an exception. A Failed response throws
			// after its handlers run, and any other status, Pending included, throws
			// InvalidOperationException.
			if (response.Status == ProvisionRequestStatus.Fulfilled)
			{
				if (this.ProvisionCompleted != null)
				{
					ProvisionEventArgs args = new ProvisionEventArgs(request, response);

					try
					{
						this.ProvisionCompleted(this, args);
					}
					catch (Exception e)
					{
						logger.Error("Error on ProvisionCompleted event: " + e.Message, e);
						// A handler error on completion is rethrown, while one on failure is only
						// logged.
						throw new Exception("Error on ProvisionCompleted event: " + e.Message, e);
					}
				}
			}
			else if (response.Status == ProvisionRequestStatus.Failed)
			{
				if (this.ProvisionFailed != null)
				{
					ProvisionEventArgs args = new ProvisionEventArgs(request, response);

					try
					{
						this.ProvisionFailed(this, args);
					}
					catch (Exception e)
					{
						logger.Error("Error on ProvisionFailed event: " + e.Message, e);
					}
				}

				// This throws even when there are no handlers, so callers must expect an exception
				// for every failed response.
				throw new Exception("Provision failed: " + response.Error + " " + response.Failure);
			}
			else
			{
				throw new InvalidOperationException("Provision response status is pending!");
			}
		}
        
        #region Private Fields
        
        /// <summary>
        /// A single static logger is shared by every event source and subclass.
        /// </summary>
        protected static readonly Logger logger = new Logger();

        #endregion
        #region IProvisionEventSource Members

        IDictionary<string, string> IProvisionEventSource.Metadata
        {
            get { return this.Metadata; }
        }
        #endregion

    }
}
