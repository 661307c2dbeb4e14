/*
 * License with no practical node limits: both maxima report Int32.MaxValue, the largest int, while
 * the MAC address list and metadata are null rather than empty.
 */
using System;
using System.Collections.Generic;

namespace Valdero.Licensing
{
    /// <summary>
    /// This license represents the Valdero Enterprise license
    /// </summary>
    internal class UnlimitedLicense : ILicenseSpecification
    {
        #region ILicenseSpecification Members

        public int MaxMasterNodes
        {
            get { return Int32.MaxValue; }
        }

        public int MaxWorkerNodes
        {
            get { return Int32.MaxValue; }
        }

        /// <summary>
        /// Null, as DefaultLicenseFactory reads it, means no MAC restriction; callers must test for
        /// null before reading Count.
        /// </summary>
        public IList<string> MACAddresses
        {
            get 
            {
                return null;
            }
        }

        public Dictionary<string, string> LicenseMetadata
        {
            get
            {
                return null;
            }
        }
 
        #endregion 
    }
}
