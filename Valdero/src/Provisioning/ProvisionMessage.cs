using System;
using Valdero.Entity;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Base class for all messages related with provisioning activities.
    /// </summary>
    [Serializable]
    public class ProvisionMessage : Message
    {
        /// <summary>
        /// Initializes a new instance of this class with the default target service, which is
        /// the Resource Provisioning Service.
        /// </summary>
        protected ProvisionMessage()
            : this("ResourceProvisioningService")
        {
        }

        /// <summary>
        /// Initializes a new instance of this class with the specified target service.
        /// </summary>
        /// <param name="targetService">string containing the name of the target service</param>
        protected ProvisionMessage(String targetService)
            : base(targetService)
        {
        }

        /// <summary>
        /// Initializes a new instance of this class with the specified source and target services.
        /// </summary>
        /// <param name="sourceService">string containing the name of the source service</param>
        /// <param name="targetService">string containing the name of the target service</param>
        protected ProvisionMessage(String sourceService, String targetService)
            : base(sourceService, targetService)
        {
        }

    }
}
