/*
 * Answers, for each credential, whether execution, admin or view access is granted, and whether
 * permissions are required at all.
 */
namespace Valdero.Security
{
    public interface IAuthorisationProvider
    {
        bool IsExecutionGranted(ICredential credential);
        bool IsAdminGranted(ICredential credential);
        bool IsViewGranted(ICredential credential);
        bool IsPermissionRequired();
    }
}
