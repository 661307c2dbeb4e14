/*
 * Authentication failure exception that carries an AuthenticationErrorDetails. It writes those
 * details into the serialized exception, so they survive being passed across a remoting boundary.
 */
namespace Valdero.Security
{
    #region Using Directives

    using System;
    using System.Runtime.Serialization;

    #endregion

    /// <summary>
    /// Summary description for AuthenticationException.
    /// </summary>
    [Serializable]
    public class AuthenticationException : FrameworkException
    {
        private AuthenticationErrorDetails details;

        public AuthenticationErrorDetails ErrorDetails
        {
            get { return this.details; }
        }

        public AuthenticationException()
            : base("Unknown authentication failure")
        {
            this.details = new AuthenticationErrorDetails();
        }

        /// <summary>
        /// The message is built from the details. For example, user "guest" with INVALID_PASSWORD
        /// gives "User guest authentication failure due to Invalid Password". A null details throws
        /// before the constructor body runs.
        /// </summary>
        public AuthenticationException(AuthenticationErrorDetails details)
            : base(string.Format("User {0} authentication failure due to {1}", details.User, details.ErrorString))
        {
            this.details = details;
        }

        protected AuthenticationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            // This must read the same "ErrorDetails" key that GetObjectData writes, or
            // deserialization fails.
            this.details = (AuthenticationErrorDetails)info.GetValue("ErrorDetails", typeof(AuthenticationErrorDetails));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ErrorDetails", this.details, typeof(AuthenticationErrorDetails));
        }
    }
}
