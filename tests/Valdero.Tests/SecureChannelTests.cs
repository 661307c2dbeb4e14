/*
 * Checks end to end that a client in the test process can reach a master and worker pair only when
 * all three share one key. The test writes a generated key into both nodes' services files and
 * into the client's static encryptor factory, MAC key and authentication type, then submits one
 * task. It then switches the client to a fresh key and expects the submission to throw, the
 * application to carry the Error flag, and the master to log the bad authentication code. Because
 * those settings are static, the test saves them first and puts them back in finally.
 */
using System;
using System.Threading;
using Valdero.Entity;
using Valdero.Security;
using Valdero.Security.Authentication;
using Valdero.Security.Cryptography;
using Valdero.Tasks;
using Valdero.Tasks.BaseTasks;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// The secure channel is process-wide in the client (the test process): its tests run alone.
    /// </summary>
    [CollectionDefinition("SecureChannel", DisableParallelization = true)]
    public class SecureChannelCollection
    {
    }

    /// <summary>
    /// Master and worker whose node configuration says SecureCommunications, with the shared key
    /// in the services files' group Security, and clients that turn the secure channel on.
    /// </summary>
    [Collection("SecureChannel")]
    public class SecureChannelTests : ContainerTest
    {
        /// <summary>
        /// Points every process-wide piece of the client's channel at one key: an AES encryptor
        /// factory as the default, the MAC shared key, and shared-secret authentication. It then
        /// turns the channel on. Calling it again with another key replaces all of them together,
        /// which is how the test builds a client whose key no longer matches the nodes'.
        /// </summary>
        private static void UseKey(byte[] key)
        {
            AESChannelEncryptorFactory factory = new AESChannelEncryptorFactory();
            factory.Key = key;
            ChannelEncryptorFactory.DefaultChannelEncryptorFactory = factory;
            MACAuthenticator.SharedKey = key;
            SecureChannelHandler.SecureChannelEnabled = true;
            MessageDispatcher.AuthenticationType = AuthenticationType.SharedSecretKey;
        }

        [Fact]
        public void TaskRunsForAClientOnTheNodesKeyAndAClientOnAnotherKeyIsRefused()
        {
            byte[] key = AESCryptoUtil.GenerateKey();
            // The edit replaces the "<Groups>" text with this string, which itself starts with
            // that tag. The Security group with the Base64 key therefore ends up as the first
            // group.
            string security = "<Groups><Group name=\"Security\"><Property name=\"SharedAuthenticationKey\" value=\""
                + Convert.ToBase64String(key) + "\" /></Group>";
            Func<string, string> edit = services => services.Replace("<Groups>", security);
            // The static settings are captured before anything changes so the finally block can
            // restore them for later tests.
            IChannelEncryptorFactory encryptorFactory = ChannelEncryptorFactory.DefaultChannelEncryptorFactory;
            byte[] macKey = MACAuthenticator.SharedKey;
            AuthenticationType authenticationType = MessageDispatcher.AuthenticationType;
            try
            {
                // Both nodes get the edited services file and the SecureCommunications element, so
                // master and worker hold the key the client is about to use.
                Configuration configuration = StartContainersForClient(edit, edit, "<SecureCommunications>true</SecureCommunications>");
                UseKey(key);
                ValderoApplication<ValderoTask, TaskManager> app = new ValderoApplication<ValderoTask, TaskManager>("secure", configuration);
                ManualResetEvent finished = new ManualResetEvent(false);
                app.WorkUnitFinished += (s, e) => finished.Set();
                // A zero-delay WaitTask makes the 120 s wait measure only scheduling over the
                // secure channel; both nodes' output becomes the failure message.
                app.ExecuteWorkUnit(new ValderoTask(new WaitTask { Delay = TimeSpan.Zero }));
                Assert.True(finished.WaitOne(120000), MasterOut.ToString() + WorkerOut);
                app.StopExecution();

                // A newly generated key differs from the nodes' key, so this client's messages
                // carry MACs the master rejects.
                UseKey(AESCryptoUtil.GenerateKey());
                ValderoApplication<ValderoTask, TaskManager> refused = new ValderoApplication<ValderoTask, TaskManager>("refused", configuration);
                Assert.ThrowsAny<Exception>(() => refused.ExecuteWorkUnit(new ValderoTask(new WaitTask())));
                // The state is masked, so the assert holds whenever the Error flag is set,
                // whatever other flags accompany it.
                Assert.Equal(ApplicationState.Error, refused.State & ApplicationState.Error);
                Assert.True(Logged(MasterOut, "invalid Authentication Code"), MasterOut.ToString());
            }
            finally
            {
                StopContainers();
                SecureChannelHandler.SecureChannelEnabled = false;
                MessageDispatcher.AuthenticationType = authenticationType;
                ChannelEncryptorFactory.DefaultChannelEncryptorFactory = encryptorFactory;
                MACAuthenticator.SharedKey = macKey;
            }
        }
    }
}
