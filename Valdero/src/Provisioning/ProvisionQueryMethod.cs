using System;

namespace Valdero.Provisioning
{
    /// <summary>
    /// The specifying method in the ProvisionQuery object in order to facilitate the query operation of <see cref="Valdero.Provisioning.Provider"/>
    /// </summary>
    [Serializable]
    public enum ProvisionQueryMethod
    {
        /// <summary>
        /// Selects what a provisioning query targets, whether a single resource, a provision
        /// request or a whole pool.
        /// </summary>
        Resource = 0,
        Request = 1,
        Pool = 2
    }
}
