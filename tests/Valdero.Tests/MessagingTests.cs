/*
 * Exercises message dispatch and the channel envelope. A send to a closed loopback port must come
 * back as an ErrorMessage rather than throw, and envelopes built by SecureChannelHandler must be
 * read back only under the channel mode and MAC key they were made with. Each test changes static
 * settings: the secure-channel flag, the MAC shared key, the default encryptor factory and the
 * dispatcher's attempt count. The instance fields capture these when xUnit constructs the class
 * for each test, and Dispose writes them back, so no test leaks its settings into the next. One
 * test instead checks how the anonymous authentication provider decodes credentials and keeps its
 * user map on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using Valdero.Entity;
using Valdero.Runtime;
using Valdero.Security;
using Valdero.Security.Authentication;
using Valdero.Security.Cryptography;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// Message dispatch and the channel envelope (SecureChannelHandler) every message travels in.
    /// The static dispatcher and channel settings are restored after each test.
    /// </summary>
    public class MessagingTests : IDisposable
    {
        /// <summary>
        /// This is static, so one generated AES key serves every test in the run, and SecureOn
        /// gives it to each new factory so that an envelope is made and read with the same key.
        /// </summary>
        private static readonly byte[] EncryptionKey = AESCryptoUtil.GenerateKey();

        /// <summary>
        /// Field initializers run when the instance is built, before the test body runs, so these
        /// fields hold the values each test started with.
        /// </summary>
        private readonly bool secureChannel = SecureChannelHandler.SecureChannelEnabled;
        private readonly byte[] sharedKey = MACAuthenticator.SharedKey;
        private readonly IChannelEncryptorFactory encryptorFactory = ChannelEncryptorFactory.DefaultChannelEncryptorFactory;
        private readonly int maxAttempts = MessageDispatcher.MaxAttempts;

        public void Dispose()
        {
            SecureChannelHandler.SecureChannelEnabled = secureChannel;
            MACAuthenticator.SharedKey = sharedKey;
            ChannelEncryptorFactory.DefaultChannelEncryptorFactory = encryptorFactory;
            MessageDispatcher.MaxAttempts = maxAttempts;
        }

        /// <summary>
        /// Installs an AES encryptor factory with the static key, sets the given MAC key and turns
        /// the secure channel on, so the next CreateChannelMessage builds a SecuredChannelMessage.
        /// The MAC key is a parameter so a test can later swap it and check that the envelope is
        /// refused.
        /// </summary>
        private static void SecureOn(byte[] macKey)
        {
            AESChannelEncryptorFactory factory = new AESChannelEncryptorFactory();
            factory.Key = EncryptionKey;
            ChannelEncryptorFactory.DefaultChannelEncryptorFactory = factory;
            MACAuthenticator.SharedKey = macKey;
            SecureChannelHandler.SecureChannelEnabled = true;
        }

        [Fact]
        public void UnreachableNodeAnswersErrorMessage()
        {
            // Binding to port 0 lets the OS pick a free port, and stopping the listener at once
            // leaves a port with nobody listening on it, so the send cannot connect.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            MessageDispatcher.Configure();
            // A single attempt keeps the failing send short. The failure is expected in the reply,
            // wrapped in an ErrorMessage, and is not thrown.
            MessageDispatcher.MaxAttempts = 1;

            Message reply = MessageDispatcher.SendMessage("127.0.0.1",
                "tcp://127.0.0.1:" + port + "/Valdero", new ProbeQueryMessage("Test"));

            ErrorMessage error = Assert.IsType<ErrorMessage>(reply);
            Assert.IsType<CommunicationException>(error.Cause);
        }

        [Fact]
        public void EnvelopeWithSecureChannelOffCarriesMessageAsIs()
        {
            SecureChannelHandler.SecureChannelEnabled = false;
            Message message = new ProbeQueryMessage("Test");

            IChannelMessage envelope = SecureChannelHandler.CreateChannelMessage(message, AuthenticationType.SharedSecretKey);

            // With the secure channel off, the envelope carries the original instance unchanged,
            // so GetMessage gives back the very same object.
            Assert.IsType<UnSecuredChannelMessage>(envelope);
            Assert.Same(message, SecureChannelHandler.GetMessage(envelope));
        }

        [Fact]
        public void SecuredEnvelopeRoundTripsUnderSharedKey()
        {
            SecureOn(new byte[] { 1, 2, 3, 4 });
            Message message = new ProbeQueryMessage("Test");

            IChannelMessage envelope = SecureChannelHandler.CreateChannelMessage(message, AuthenticationType.SharedSecretKey);

            Assert.IsType<SecuredChannelMessage>(envelope);
            Message received = SecureChannelHandler.GetMessage(envelope);
            Assert.IsType<ProbeQueryMessage>(received);
            // The messages are compared by Id because the secured path need not give back the same
            // instance.
            Assert.Equal(message.Id, received.Id);
        }

        [Fact]
        public void MacMadeUnderAnotherKeyOrForAnotherMessageIsRefused()
        {
            SecureOn(new byte[] { 1, 2, 3, 4 });
            IChannelMessage envelope = SecureChannelHandler.CreateChannelMessage(new ProbeQueryMessage("Test"), AuthenticationType.SharedSecretKey);
            // Both envelopes are made under the same key, so copying one MAC onto the other
            // message must still fail: the code is tied to the message content as well as to the
            // key.
            SecuredChannelMessage other = (SecuredChannelMessage)SecureChannelHandler.CreateChannelMessage(new ProbeQueryMessage("Other"), AuthenticationType.SharedSecretKey);
            other.MAC = ((SecuredChannelMessage)envelope).MAC;     // the valid code of another message
            Assert.Throws<ValderoAuthenticationException>(() => SecureChannelHandler.GetMessage(other));
            // Changing the shared key afterwards makes the untouched first envelope fail as well,
            // because GetMessage checks against the key in force when it reads.
            MACAuthenticator.SharedKey = new byte[] { 9, 9, 9, 9 };

            Assert.Throws<ValderoAuthenticationException>(() => SecureChannelHandler.GetMessage(envelope));
        }

        /// <summary>
        /// Its OnDeserialized hook sets the static Made flag, so the test can tell whether the
        /// provider ever deserialized an object that is not a credential.
        /// </summary>
        [Serializable]
        public class NotACredential
        {
            public static bool Made;

            [OnDeserialized]
            private void OnMade(StreamingContext context) { Made = true; }
        }

        [Fact]
        public void CredentialPayloadGivesItsUserOtherTypesAreNotMadeAndAnAssociationIsKeptOnceAndAnUnreadableMapIsNotOverwritten()
        {
            AnonymousAuthenticationProvider provider = new AnonymousAuthenticationProvider();
            // A unique temp path keeps this map apart from any other run, and the finally block
            // deletes the file.
            provider.SecurityMapping = Path.Combine(Path.GetTempPath(), "valdero-security-" + Guid.NewGuid().ToString("N"));
            try
            {
                Assert.Equal("demo", ((UserCredentials)provider.GetCredential(new UserCredentials("demo", "pw").ToByte())).Username);
                // Serialized bytes of some other type give the anonymous user, and the false Made
                // flag below shows that the type was never deserialized.
                Assert.Equal("anonymous", ((UserCredentials)provider.GetCredential(IOUtil.Serialize(new NotACredential()))).Username);
                Assert.False(NotACredential.Made);

                provider.AssociateUser("u1", new UserCredentials("alice", "pw"));
                // The same credentials associated under two ids give one map entry, keyed by a
                // byte array, whose list holds both ids in the order they were added.
                provider.AssociateUser("u2", new UserCredentials("alice", "pw"));
                var mapping = (Dictionary<byte[], List<string>>)IOUtil.Deserialize(File.ReadAllBytes(provider.SecurityMapping));
                Assert.Equal(new[] { "u1", "u2" }, Assert.Single(mapping.Values));

                // A stored map that cannot be read is kept, not written over with an empty one.
                byte[] damaged = new byte[] { 1, 2, 3 };
                File.WriteAllBytes(provider.SecurityMapping, damaged);
                // AssociateUser reports false when the stored map cannot be read.
                Assert.False(provider.AssociateUser("u3", new UserCredentials("bob", "pw")));
                Assert.Equal(damaged, File.ReadAllBytes(provider.SecurityMapping));
            }
            finally
            {
                File.Delete(provider.SecurityMapping);
            }
        }

        [Fact]
        public void EnvelopeOfTheOtherChannelModeIsRefused()
        {
            SecureChannelHandler.SecureChannelEnabled = false;
            IChannelMessage plain = SecureChannelHandler.CreateChannelMessage(new ProbeQueryMessage("Test"), AuthenticationType.SharedSecretKey);
            SecureOn(new byte[] { 1, 2, 3, 4 });
            IChannelMessage secured = SecureChannelHandler.CreateChannelMessage(new ProbeQueryMessage("Test"), AuthenticationType.SharedSecretKey);

            // Each envelope is accepted only in the mode it was made in: the plain one is refused
            // once secure mode is on, and the secured one is refused once secure mode is off
            // again.
            Assert.Throws<ValderoAuthenticationException>(() => SecureChannelHandler.GetMessage(plain));
            SecureChannelHandler.SecureChannelEnabled = false;
            Assert.Throws<ValderoAuthenticationException>(() => SecureChannelHandler.GetMessage(secured));
        }
    }
}
