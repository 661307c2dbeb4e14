/*
 * Tests runtime helpers. Configuration protection must turn bytes into different bytes and back
 * again, and must reject input it did not produce. A node configuration saved to a new nested path
 * must load back with its settings and become Configuration.Current.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Valdero.Runtime;
using Valdero.Runtime.Common;
using Xunit;

namespace Valdero.Tests
{
    public class RuntimeTests
    {
        [Fact]
        public void ConfigurationProtection_RoundTrip()
        {
            byte[] plain = Encoding.UTF8.GetBytes("<Configuration><Password>secret</Password></Configuration>");

            byte[] cipher = ConfigurationProtectionUtil.EncryptConfigurationData(plain);

            Assert.NotEqual(plain, cipher);
            // Decrypting the cipher must give back exactly the original bytes.
            Assert.Equal(plain, ConfigurationProtectionUtil.DecryptConfigurationData(cipher));
        }

        [Fact]
        public void ConfigurationProtection_DataNotEncryptedWithTheKey_Fails()
        {
            // Forty zero bytes serve as plaintext; only the cipher is used, to be corrupted below.
            byte[] cipher = ConfigurationProtectionUtil.EncryptConfigurationData(new byte[40]);

            // Not a whole number of blocks, and a whole block with its padding changed.
            Assert.ThrowsAny<CryptographicException>(
                () => ConfigurationProtectionUtil.DecryptConfigurationData(new byte[] { 1, 2, 3, 4, 5 }));
            // Flipping every bit of the last byte leaves the length whole, so decryption fails on
            // the content and not on the size.
            cipher[cipher.Length - 1] ^= 0xFF;
            Assert.ThrowsAny<CryptographicException>(
                () => ConfigurationProtectionUtil.DecryptConfigurationData(cipher));
        }

        [Fact]
        public void NodeConfiguration_SaveThenLoad_KeepsSettings()
        {
            // A fresh directory per run; its "sub" folder does not exist beforehand, so Save must
            // create missing directories.
            string dir = Path.Combine(Path.GetTempPath(), "valdero-cfg-" + Guid.NewGuid().ToString("N"));
            string path = Path.Combine(dir, "sub", Configuration.VALDERO_CFG_XML);
            try
            {
                Configuration cfg = Configuration.GetNewConfiguration();
                cfg.Port = 9191;
                cfg.NodeUri = "tcp://127.0.0.1:9191/Valdero";
                cfg.NodeType = NodeType.Master;
                // The empty entry between the commas is dropped, so GroupSet holds only "a" and
                // "b".
                cfg.Groups = "a,,b";
                cfg.IndexServers = new[] { "tcp://127.0.0.1:9090/Valdero" };
                cfg.Cost = 0.5;
                cfg.Save(path);

                Configuration loaded = Configuration.GetConfiguration(path);

                // GetConfiguration also makes the loaded configuration the current one.
                Assert.Same(loaded, Configuration.Current);
                Assert.Equal(9191, loaded.Port);
                Assert.Equal("tcp://127.0.0.1:9191/Valdero", loaded.NodeUri);
                Assert.Equal(NodeType.Master, loaded.NodeType);
                Assert.Equal(new[] { "a", "b" }, loaded.GroupSet);
                Assert.Equal(cfg.IndexServers, loaded.IndexServers);
                Assert.Equal(0.5, loaded.Cost);
                // No id was saved, so one is made from the host name and port.
                Assert.Equal(Configuration.GetId(System.Net.Dns.GetHostName(), 9191), loaded.Id);
            }
            finally
            {
                // Removes the temporary tree even when an assertion failed.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
