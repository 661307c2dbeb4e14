using System;

namespace Valdero.Security
{
    /// <summary>
    /// An interface that declares methods for authenticating credentials.
    /// </summary>
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// Gets the type of the credential type this provider authenticates.
        /// </summary>
        Type AcceptedCredentials { get; }

        /// <summary>
        /// Authenticates a credential using default mechanism.
        /// </summary>
        /// <param name="credential"></param>
        /// <returns></returns>
        bool Authenticate(ICredential credential);

        /// <summary>
        /// Authenticates a credential using custom mechanism. Populates error report.
        /// </summary>
        /// <param name="credential"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        bool Authenticate(ICredential credential, out AuthenticationErrorDetails details);

        /// <summary>
        /// Gets whether authentication is required or not.
        /// </summary>
        /// <returns></returns>
        bool IsSecurityRequired();

        /// <summary>
        /// Gets credentials based on information provided.
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        ICredential GetCredential(byte[] payload);

        /// <summary>
        /// Associates user with a set of credentials.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="credentials"></param>
        /// <returns></returns>
        bool AssociateUser(string user, ICredential credentials);
        
    }
}
