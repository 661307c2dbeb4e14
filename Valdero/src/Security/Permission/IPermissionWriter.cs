using System.IO;
using System.Collections.Generic;

namespace Valdero.Security.Permission
{
    /// <summary>
    /// IPermissionWriter provide interface for the permission writer implementations.
    /// </summary>
    public interface IPermissionWriter
    {
        /// <summary>
        /// The implementation of this method writes the permissions on the given StreamWriter
        /// </summary>
        /// <param name="permissionChain">List of permissions</param>
        /// <param name="writer">StreamWriter</param>
        void Write(PermissionChain permissionChain, StreamWriter writer);
    }
}
