/*
 * Channel envelope that carries the message object itself, with no encryption or MAC. It records
 * the message's source node and authentication type.
 */
using System;
using Valdero.Security.Authentication;

namespace Valdero.Security
{
    [Serializable]
    public class UnSecuredChannelMessage : IChannelMessage
    {
        #region Fields
        private AuthenticationType authenticationType;
        private string source;
        private Message message;
        #endregion
        #region Properties
        public AuthenticationType AuthenticationType
        {
            get { return authenticationType; }
            set { authenticationType = value; }
        }

        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        public Message Message
        {
            get { return message; }
        }
        #endregion

        internal UnSecuredChannelMessage(Message message, AuthenticationType authenticationType)
        {
            // Source reflects SourceNode at the moment of wrapping. A null message leaves both
            // Source and Message null.
            if (null != message)
                this.source = message.SourceNode;

            this.authenticationType = authenticationType;
            this.message = message;
        }
    }
}
