using System;

namespace Valdero.Provisioning
{
    /// <summary>
    /// This class describe event arguments raised after a resource provisioning
    /// operation. It contains both the response from the service and the original request.
	/// This class also provides the possibility to specify additional arbitrary data. This makes possible to associate
    /// any provisioning event with additional state information.
    /// It is strongly recommended that the data is provided at client level as a client only event.
    /// </summary>
    public class ProvisionEventArgs : EventArgs
    {
        #region Properties

        /// <summary>
        /// The request is never null, because the constructor rejects it; the response may be null.
        /// </summary>
        protected ProvisionRequest request;

        /// <summary>
        /// Gets the next <see cref="ProvisionRequest">provisioning request</see>
        /// </summary>
        public ProvisionRequest Request
        {
            get { return request; }
        }

        protected ProvisionResponse response;

        /// <summary>
        /// Gets the result of the next <see cref="ProvisionRequest">provisioning request</see>
        /// </summary>
        public ProvisionResponse Response
        {
            get { return response; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProvisionEventArgs"/> class.
        /// </summary>
        /// <param name="request">the <see cref="ProvisionRequest">provisioning request</see> that originated 
        /// the event</param>
        /// <param name="response">the <see cref="ProvisionResponse">provisioning response</see> that is result 
        /// of the provisioning request</param>
        /// <exception cref="ArgumentNullException">if the request is null</exception>
        public ProvisionEventArgs(ProvisionRequest request, ProvisionResponse response)
        {
            // Only the request is checked; a null response is accepted and exposed as is.
            if (request == null)
            {
                throw new ArgumentNullException("request", "Provision request cannot be null.");
            }

            this.request = request;
            this.response = response;
        }
    }
}
