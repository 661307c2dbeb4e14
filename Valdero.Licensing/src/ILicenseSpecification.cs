using System.Collections.Generic;

namespace Valdero.Licensing
{
    /// <summary>
    /// Interface to a general license
    /// </summary>
    internal interface ILicenseSpecification
    {
        /// <summary>
        /// Gets the max master nodes.
        /// </summary>
        /// <value>The max master nodes.</value>
        int MaxMasterNodes { get; }
        
        /// <summary>
        /// Gets the max worker nodes.
        /// </summary>
        /// <value>The max worker nodes.</value>
        int MaxWorkerNodes { get; }
        
        /// <summary>
        /// Gets the MAC addresses.
        /// </summary>
        /// <value>The MAC addresses.</value>
        IList<string> MACAddresses { get; }

        /// <summary>
        /// May be null. A null or empty MACAddresses list means the license runs on any machine.
        /// </summary>
        Dictionary<string, string> LicenseMetadata { get; }
    }
}
