using System;

namespace Valdero.Security.Authentication
{
    /// <summary>
    /// Thrown when a message received cannot be authenticated.
    /// </summary>
    [Serializable]
    public class ValderoAuthenticationException : ValderoSecurityException
    {
        public ValderoAuthenticationException(string message)
            : base(message)
        {
        }
    }
}
