/*
 * Pairs a user name with an authentication error code and turns that code into readable text.
 */
namespace Valdero.Security
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Describes the user and the cause of an authentication failure.
    /// </summary>
    [Serializable]
    public class AuthenticationErrorDetails
    {
        private string username;

        public string User
        {
            get { return this.username; }
        }

        public string ErrorString
        {
            get
            {
                string result = "Unknown Error";

                // Only USER_NOT_FOUND and INVALID_PASSWORD have their own text. Any other code,
                // such as UNKNOWN, yields "Unknown Error".
                switch (this.code)
                {
                    case AuthenticationErrorCode.USER_NOT_FOUND:
                        result = "User Not Found";
                        break;
                    case AuthenticationErrorCode.INVALID_PASSWORD:
                        result = "Invalid Password";
                        break;
                    default:
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// With no arguments the user is "Unknown" and the code is USER_NOT_FOUND, so ErrorString
        /// reads "User Not Found".
        /// </summary>
        public AuthenticationErrorDetails() : this("Unknown", AuthenticationErrorCode.USER_NOT_FOUND)
        {
        }

        /// <summary>
        /// This initializer runs before every constructor body, and the constructor then overwrites
        /// it with the supplied code.
        /// </summary>
        private AuthenticationErrorCode code = AuthenticationErrorCode.USER_NOT_FOUND;

        public AuthenticationErrorDetails(string username, AuthenticationErrorCode code)
        {
            this.username = username;
            this.code = code;
        }
    }
}
