/*
 * Channel envelope that holds a message only as encrypted serialized bytes, together with the
 * source node and a MAC that SecureChannelHandler sets. Encryption happens in the constructor and
 * decryption happens on each read of Message. Both use the process-wide ChannelEncryptorFactory
 * default, so sender and receiver need the same key.
 */
using Valdero.Security.Authentication;
using System;

namespace Valdero.Security
{
    [Serializable]
    public class SecuredChannelMessage : IChannelMessage
    {
        private byte[] encryptedPayload;
        private AuthenticationType authenticationType;
        private string source;
        private byte[] mac;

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
            get { return GetDecryptedMessage(); }
        }

        public byte[] MAC
        {
            get { return mac; }
            set { mac = value; }
        }

        /// <summary>
        /// This is internal so the handler can compute and check the MAC over exactly the bytes
        /// that travel.
        /// </summary>
        internal byte[] EncryptedPayload
        {
            get { return encryptedPayload; }
        }

        internal SecuredChannelMessage(Message message, AuthenticationType authenticationType)
        {
            this.AuthenticationType = authenticationType;
            if (null != message)
                this.source = message.SourceNode;

            IChannelEncryptorFactory encryptorFactory = ChannelEncryptorFactory.DefaultChannelEncryptorFactory;
            // If no default factory has been set, this call fails, so secured messages need
            // ChannelEncryptorFactory configured first.
            IChannelEncryptor encryptor = encryptorFactory.CreateChannelEncryptor();

            // A null message leaves the payload null, and Message then returns null.
            if (null != message)
            {
                byte[] serializedMsg = IOUtil.Serialize(message);
                this.encryptedPayload = encryptor.Encrypt(serializedMsg);
            }
        }

        /// <summary>
        /// Each call decrypts and deserializes afresh, so every read of Message returns a new
        /// object.
        /// </summary>
        private Message GetDecryptedMessage()
        {
            if (encryptedPayload != null)
            {
                IChannelEncryptorFactory channelEncryptorFactory = ChannelEncryptorFactory.DefaultChannelEncryptorFactory;
                IChannelEncryptor channelEncrytor = channelEncryptorFactory.CreateChannelEncryptor();

                byte[] serializedMsg = channelEncrytor.Decrypt(encryptedPayload);
                Message message = (Message) IOUtil.Deserialize(serializedMsg);

                return message;
            }
            else
            {
                return null;
            }
        }
    }
}
