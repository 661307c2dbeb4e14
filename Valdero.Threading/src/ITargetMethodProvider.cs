/*
 * Exposes a work unit's remote method description for submission.
 */
#region Using Directives


#endregion

namespace Valdero.Threading
{
    public interface ITargetMethodProvider
    {
        RemoteMethodInfo TargetMethodInfo { get; }
    }
}
