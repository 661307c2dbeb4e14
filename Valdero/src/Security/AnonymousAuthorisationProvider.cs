namespace Valdero.Security
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Summary description for AnonymousAuthorisationProvider.
    /// </summary>
    public class AnonymousAuthorisationProvider : IAuthorisationProvider
    {
        public AnonymousAuthorisationProvider()
        {
        }

        /// <summary>
        /// Always returns <b>true</b> because the anonymous access control allow any
        /// submission.
        /// </summary>
        /// <param name="credential">No need for credentials in this case.</param>
        /// <returns>Always <b>true</b>.</returns>
        public bool IsExecutionGranted(ICredential credential)
        {
            return true;
        }

        /// <summary>
        /// Always returns <b>true</b> because the anonymous access control allow any
        /// submission.
        /// </summary>
        /// <param name="credential">No need for credentials in this case.</param>
        /// <returns>Always <b>true</b>.</returns>
        public Boolean IsAdminGranted(ICredential credential)
        {
            return true;
        }

        /// <summary>
        /// Always returns <b>true</b> because the anonymous access control allow any
        /// submission.
        /// </summary>
        /// <param name="credential">No need for credentials in this case.</param>
        /// <returns>Always <b>true</b>.</returns>
        public Boolean IsViewGranted(ICredential credential)
        {
            return true;
        }

        /// <summary>
        /// Always returns <b>false</b> because the anonymous access control allow any
        /// submission that does not need to be checked.
        /// </summary>
        /// <value><b>False</b>.</value>
        public Boolean IsPermissionRequired()
        {
            return false;
        }
    }
}
