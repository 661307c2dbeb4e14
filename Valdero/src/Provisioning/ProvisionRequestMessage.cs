using System;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Request message employed for requesting resources. The message contains both client information (serialized
    /// in the base class) and the actual <see cref="ProvisionRequest"/> generated when the client wants to request
    /// for resource. The decoupling in two message types is for enabling scenarios where clients are 
    /// detached from their pool information.
    /// </summary>
    [Serializable]
    public sealed class ProvisionRequestMessage : ProvisionMessage
    {
        #region Properties

        private ProvisionRequest request;

        /// <summary>
        /// Gets the request transported in this message.
        /// </summary>
        public ProvisionRequest Request
        {
            get { return request; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProvisionRequestMessage"/> class.
        /// </summary>
        /// <param name="sourceService">name of the source service</param>
        /// <param name="request">the originating request</param>
        public ProvisionRequestMessage(String sourceService, ProvisionRequest request)
            : base(sourceService, "ResourceProvisioningService")
        {
            this.request = request;
        }
    }
}
