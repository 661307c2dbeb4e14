using System;
using System.Collections.Generic;

namespace Valdero.Provisioning
{
    /// <summary>
    /// An auxiliary class employed for querying the utilization rate of a resource provider.
    /// </summary>
    [Serializable]
    public sealed class ResourcePoolQueryMessage : ProvisionMessage
    {
        #region Properties

        /// <summary>
        /// The list starts empty and is filled by the caller through the Pools property.
        /// </summary>
        private List<String> poolNames = new List<String>();
        /// <summary>
        /// Gets the list of the providers you want to know the utilization rate of.
        /// </summary>
        public List<String> Pools
        {
            get { return this.poolNames; }
        }

        #endregion

        /// <summary>
        /// No pools are set here; an empty list is sent unless the caller adds names.
        /// </summary>
        public ResourcePoolQueryMessage()
            : base("ResourceProvisioningService")
        {
        }
    }
}
