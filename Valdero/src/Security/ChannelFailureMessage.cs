/*
 * Channel message that reports a failure by description instead of carrying a payload.
 * SecureChannelHandler.GetMessage turns it into a ValderoAuthenticationException that carries this
 * description.
 */
namespace Valdero.Security
{
    using Valdero;
    using Valdero.Security.Authentication;
    using System;

    [Serializable]
    public class ChannelFailureMessage : IChannelMessage
    {
        private string failureDescription;
        /// <summary>
        /// This stays None unless a sender sets it.
        /// </summary>
        private AuthenticationType authenticationType = AuthenticationType.None;
        private string source;

        public string FailureDescription
        {
            get
            {
                return this.failureDescription;
            }
            set
            {
                this.failureDescription = value;
            }
        }

        public AuthenticationType AuthenticationType
        {
            get
            {
                return this.authenticationType;
            }
            set
            {
                this.authenticationType = value;
            }
        }

        public string Source
        {
            get
            {
                return this.source;
            }
            set
            {
                this.source = value;
            }
        }

        public Message Message
        {
            get
            {
                // Always null, because a failure carries no message. Callers must check the
                // channel type first instead of relying on this property.
                return null;
            }
        }

        public ChannelFailureMessage(string failureDescription)
        {
            this.failureDescription = failureDescription;
        }
    }
}
