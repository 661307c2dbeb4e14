/*
 * Carries resource identifiers to release to the resource provisioning service; the constructor
 * stores the caller's list itself, replacing the empty default, so passing null leaves Resources
 * null.
 */
using System;
using System.Collections.Generic;

namespace Valdero.Provisioning
{
    [Serializable]
    public sealed class ReleaseRequestMessage : ProvisionMessage
    {
        #region Properties

        private List<String> resourceIds = new List<String>();
        public List<String> Resources
        {
            get { return this.resourceIds; }
        }

        #endregion

        public ReleaseRequestMessage(List<String> resourceIds)
            : base("ResourceProvisioningService")
        {
            this.resourceIds = resourceIds;
        }
    }
}
