using System.IO;

namespace Valdero.Security.Permission
{
    /// <summary>
    /// IPermissionReader provide the interface for the permission reader implementations
    /// </summary>
    public interface IPermissionReader
    {
        /// <summary>
        /// This method read the stream and return the permission     
        /// </summary>
        /// <param name="reader">StreamReader</param>
        /// <returns></returns>
        PermissionChain Read(StreamReader reader);
    }
}
