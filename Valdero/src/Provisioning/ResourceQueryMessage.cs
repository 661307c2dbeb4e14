using System;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Message class that contains information about queries for available resources of a specific resource
    /// provider.
    /// </summary>
    [Serializable]
    public sealed class ResourceQueryMessage : ProvisionMessage
    {
        private string poolName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceQueryMessage"/> class.
        /// </summary>
        /// <param name="poolName">string containing the name of the resource pool the resources are requested for</param>
        public ResourceQueryMessage(String poolName)
            : base("ResourceProvisioningService")
        {
            // The pool name is stored without a check, so null is kept.
            this.poolName = poolName;
        }

        #region Properties

        /// <summary>
        /// Gets the name of the provider resources are request for.
        /// </summary>
        public string Pool
        {
            get { return this.poolName; }
        }

        #endregion
    }
}
