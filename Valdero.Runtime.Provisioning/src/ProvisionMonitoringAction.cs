using System;

namespace Valdero.Runtime.Provisioning
{
    /// <summary>
    /// Describes the action the Provisioning Service has
    /// to do to satisfy a specific provision request.
    /// </summary>
    [Serializable]
    public enum ProvisionMonitoringAction
    {
        /// <summary>
        /// One or more new nodes must be provisioned.
        /// </summary>
        Provision,
        
        /// <summary>
        /// One or more nodes must be activated.
        /// </summary>
        Active,
        
        /// <summary>
        /// One or more nodes must be deactivated (shutdown).
        /// </summary>
        Release
    }
}
