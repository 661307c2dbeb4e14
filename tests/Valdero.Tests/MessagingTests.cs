/*
 * Tests message sending and the envelope that SecureChannelHandler builds with
 * CreateChannelMessage and opens with GetMessage. Sealing and opening are tried with encryption
 * and MAC checking both on and off. SecureOn switches the secure channel on with a class-wide AES
 * key and a chosen MAC key.
 */
using System;
using System.Net;
using System.Net.Sockets;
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
        /// One AES key for the whole class, generated once.
        /// </summary>
        private static readonly byte[] EncryptionKey = AESCryptoUtil.GenerateKey();

        /// <summary>
        /// Captured per test instance, before the test changes the static settings.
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
        /// Installs the encryptor factory and the MAC key before enabling the secure channel.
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
            // Binding to port 0 gets a free port from the system; stopping the listener leaves
            // nothing listening on it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            MessageDispatcher.Configure();
            // One attempt, so the refused connection is reported without retries.
            MessageDispatcher.MaxAttempts = 1;

            // The failure comes back as an ErrorMessage reply rather than as an exception.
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

            Assert.IsType<UnSecuredChannelMessage>(envelope);
            // With the secure channel off, the envelope hands back the very same message object.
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
            // Only the type and Id of the message read back are checked, not whether it is the
            // same object.
            Assert.Equal(message.Id, received.Id);
        }

        [Fact]
        public void MacMadeUnderAnotherKeyIsRefused()
        {
            SecureOn(new byte[] { 1, 2, 3, 4 });
            IChannelMessage envelope = SecureChannelHandler.CreateChannelMessage(new ProbeQueryMessage("Test"), AuthenticationType.SharedSecretKey);
            // Changing the shared key after sealing makes the MAC no longer match.
            MACAuthenticator.SharedKey = new byte[] { 9, 9, 9, 9 };

            Assert.Throws<ValderoAuthenticationException>(() => SecureChannelHandler.GetMessage(envelope));
        }

        [Fact]
        public void EnvelopeOfTheOtherChannelModeIsRefused()
        {
            SecureChannelHandler.SecureChannelEnabled = false;
            IChannelMessage plain = SecureChannelHandler.CreateChannelMessage(new ProbeQueryMessage("Test"), AuthenticationType.SharedSecretKey);
            // Secure mode is turned on only after the plain envelope has been built.
            SecureOn(new byte[] { 1, 2, 3, 4 });
            IChannelMessage secured = SecureChannelHandler.CreateChannelMessage(new ProbeQueryMessage("Test"), AuthenticationType.SharedSecretKey);

            // A plain envelope is refused while the secure channel is on.
            Assert.Throws<ValderoAuthenticationException>(() => SecureChannelHandler.GetMessage(plain));
            SecureChannelHandler.SecureChannelEnabled = false;
            // A secured envelope is likewise refused while the channel is off.
            Assert.Throws<ValderoAuthenticationException>(() => SecureChannelHandler.GetMessage(secured));
        }
    }
}
