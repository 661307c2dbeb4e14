namespace Valdero.Security
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Summary description for AnonymousAuthenticationProvider.
    /// </summary>
    public class AnonymousAuthenticationProvider : AuthenticationProviderBase
    {
        public AnonymousAuthenticationProvider()
        {
        }

        /// <summary>
        /// Anonymous authorisation mechanism does not require any security
        /// context, thus further security actions like attaching user credentials
        /// or authentication attempts are not performed. Return <b>false</b>
        /// for this provider.
        /// </summary>
        /// <returns>Always return <b>false</b>.</returns>
        public override Boolean IsSecurityRequired()
        {
            return false;
        }

        /// <summary>
        /// For the anonymous authentication provider the credentials are not
        /// required to be examined. This method actually instantiate a 
        /// UserCredentials object by setting username as 'anonymous' and leaving
        /// the password blank.
        /// </summary>
        /// <param name="payload">Not relevant for anonymous access control.</param>
        /// <returns>A new UserCredentials object.</returns>
        protected override ICredential DoGetCredentials(byte[] payload)
        {
            return new UserCredentials("anonymous", "");
        }

        /// <summary>
        /// For the anonymous authentication provider, this operation always
        /// returns <b>true</b>, because the access is always authorised, no 
        /// matter what.
        /// </summary>
        /// <param name="userCredentials">The user credentials. Not relevant.</param>
        /// <returns>Always true.</returns>
        protected override Boolean DoAuthenticate(ICredential userCredentials)
        {
            return true;
        }

        public override Type AcceptedCredentials
        {
            get { return typeof (ICredential); }
        }
    }
}
