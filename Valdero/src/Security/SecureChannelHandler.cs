/*
 * Wraps outgoing messages in a secured or plain channel envelope and unwraps incoming ones. It
 * checks that the envelope type agrees with the process-wide SecureChannelEnabled switch.
 * MessageDispatcher builds each request with CreateChannelMessage and reads each reply with
 * GetMessage, and it retries when the ValderoAuthenticationException thrown here reaches it.
 */
using Valdero;
using Valdero.Security.Authentication;
using System;

namespace Valdero.Security
{
    public static class SecureChannelHandler
    {
        private static bool secureChannelEnabled;
        public static bool SecureChannelEnabled
        {
            get { return secureChannelEnabled; }
            set { secureChannelEnabled = value; }
        }
        public static IChannelMessage CreateChannelMessage(Message message, AuthenticationType authenticationType)
        {
            IChannelMessage channelMessage;
            // Encryption and a MAC apply only when secure channels are enabled and the type is
            // SharedSecretKey. Every other combination sends the message in clear.
            if (secureChannelEnabled && authenticationType == AuthenticationType.SharedSecretKey)
            {
                SecuredChannelMessage securedMsg = new SecuredChannelMessage(message, authenticationType);
                MACAuthenticator authenticator = MACAuthenticator.GetMACAuthenticator();
                // The MAC covers the encrypted bytes, so the receiver can check it before
                // decrypting anything.
                byte[] msgMAC = authenticator.GetMAC(securedMsg.EncryptedPayload);
                securedMsg.MAC = msgMAC;
                channelMessage = securedMsg;
            }
            else
            {
                channelMessage = new UnSecuredChannelMessage(message, authenticationType);
            }
            if(null != message)
                channelMessage.Source = message.SourceNode;

            return channelMessage;
        }

        public static Message GetMessage(IChannelMessage channelMessage)
        {
            Message message = null;
            if (channelMessage is UnSecuredChannelMessage)
            {
                // In secure mode, a plain envelope that claims SharedSecretKey is refused. A plain
                // envelope with any other authentication type is still accepted.
                if (SecureChannelEnabled && channelMessage.AuthenticationType == AuthenticationType.SharedSecretKey)
                {
                    throw new Valdero.Security.Authentication.ValderoAuthenticationException(
                        String.Format(
                            "Authentication Failure. The message received could not be authenticated. [Source: {0}]",
                            channelMessage.Source));
                }
                message = channelMessage.Message;
            }
            else if (channelMessage is SecuredChannelMessage)
            {
                if (!secureChannelEnabled)
                {
                    throw new Valdero.Security.Authentication.ValderoAuthenticationException(String.Format(
                        "Received a secure message when the system was not setup to use secure channels. [Source: {0}].",
                        channelMessage.Source));
                }

                SecuredChannelMessage securedMsg = (SecuredChannelMessage)channelMessage;
                MACAuthenticator mac = MACAuthenticator.GetMACAuthenticator();
                // Because the MAC is checked first, a tampered payload is rejected before the
                // Message property decrypts and deserializes it.
                bool check = mac.CheckMAC(securedMsg.MAC, securedMsg.EncryptedPayload);
                if (check)
                {
                    message = channelMessage.Message;
                }
                else
                {
                    throw new Valdero.Security.Authentication.ValderoAuthenticationException(
                        String.Format(
                            "Authentication Failure. The message received has an invalid Authentication Code [Source: {0}].",
                            channelMessage.Source));
                }
            }
            else if (channelMessage is ChannelFailureMessage)
            {
                string msg = ((ChannelFailureMessage)channelMessage).FailureDescription;
                throw new Valdero.Security.Authentication.ValderoAuthenticationException(msg);
            }

            // Returns null for an envelope of any other type.
            return message;
        }
    }
}
