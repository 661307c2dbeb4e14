using System.Collections.Generic;

namespace Valdero.Licensing
{
    /// <summary>
    /// Interface for the license service
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Gets the max master nodes.
        /// </summary>
        /// <returns></returns>
        int GetMaxMasterNodes();

        /// <summary>
        /// Gets the max worker nodes.
        /// </summary>
        /// <returns></returns>
        int GetMaxWorkerNodes();

        /// <summary>
        /// May be null when no file license is active.
        /// </summary>
        Dictionary<string, string> GetLicenseMetadata();
    }
}
