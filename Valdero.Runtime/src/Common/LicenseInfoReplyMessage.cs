/*
 * A reply that carries license metadata as name-value string pairs.
 */
using System;
using System.Collections.Generic;
namespace Valdero.Runtime.Common
{
    [Serializable]
    public class LicenseInfoReplyMessage : Valdero.Message
    {

        private Dictionary<string, string> licenseMetadata;

        public Dictionary<string, string> LicenseMetadata
        {
            get { return licenseMetadata; }
        }

        public LicenseInfoReplyMessage(Dictionary<string, string> licenseMetadata)
        {
            // Stores the caller's dictionary itself, so later changes to it show through
            // LicenseMetadata; null is accepted.
            this.licenseMetadata = licenseMetadata;
        }

    }
}
