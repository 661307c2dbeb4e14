/*
 * Fallback license allowing one master node and one worker node, with no metadata and no MAC
 * restriction, both reported as null rather than empty collections.
 */
using System.Collections.Generic;

namespace Valdero.Licensing
{
    /// <summary>
    /// Represents the default, limited, Valdero license
    /// </summary>
    internal class DefaultLimitedLicense : ILicenseSpecification
    {
        #region ILicenseSpecification Members

        public int MaxMasterNodes
        {
            get { return 1; }
        }

        public int MaxWorkerNodes
        {
            get { return 1; }
        }

        /// <summary>
        /// LicenseService hands this null straight to callers of GetLicenseMetadata.
        /// </summary>
        public Dictionary<string, string> LicenseMetadata
        {
            get { return null; }
        }
        #endregion

        #region ILicenseSpecification Members


        public IList<string> MACAddresses
        {
            get { return null; }
        }

        #endregion
    }
}
