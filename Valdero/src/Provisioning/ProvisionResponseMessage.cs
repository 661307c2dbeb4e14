using System;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Valdero <see cref="Message"/> for the <see cref="ResourceProvisioningService">resource provisioning service</see>
    /// that wraps around <see cref="ProvisionResponse"/> instances, which are the answer
    /// to <see cref="ProvisionRequest"/>.
    /// </summary>
    [Serializable]
    public class ProvisionResponseMessage : ProvisionMessage
    {
        #region Properties

        /// <summary>
        /// The wrapped response may be null; the constructor does not check it.
        /// </summary>
        private ProvisionResponse response;

        public ProvisionResponse ProvisionResponse
        {
            get { return response; }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ProvisionResponseMessage"/> class.
        /// </summary>
        /// <param name="targetService">name of the service that initiated the provisioning operation</param>
        /// <param name="response">the response for the provisioning operation</param>
        public ProvisionResponseMessage(String targetService, ProvisionResponse response)
            : base("ResourceProvisioningService", targetService)
        {
            // The provisioning service is the fixed source, and the service that started the
            // operation is the target.
            this.response = response;
        }
    }
}
