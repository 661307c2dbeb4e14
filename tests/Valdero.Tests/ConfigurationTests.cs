/*
 * Checks how Configuration loads and saves client XML files. Each test instance gets a fresh temp
 * folder, made in the constructor and deleted with its contents in Dispose. WriteFile fills in one
 * hand-written template with the credential type name, so the same file serves a known and an
 * unknown type.
 */
using System;
using System.IO;
using System.Xml;
using Valdero.Entity;
using Valdero.Security;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// The client configuration file a program loads with Configuration.GetConfiguration(path).
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps concurrently running tests out of each other's folders.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "valdero-cfg-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string WriteFile(string credentialType)
        {
            // Each call overwrites the same conf.xml.
            string path = Path.Combine(dir, "conf.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\"?>\n<Valdero>\n" +
                "  <Workspace value=\"" + dir + "\"/>\n" +
                "  <ResubmitMode value=\"MANUAL\"/>\n" +
                "  <PollingTime value=\"250\"/>\n" +
                "  <LogMessages value=\"false\"/>\n" +
                "  <SchedulerUri value=\"tcp://127.0.0.1:9090/Valdero\"/>\n" +
                "  <UserCredential type=\"" + credentialType + "\" assembly=\"Valdero\">\n" +
                "    <UserCredentials username=\"u\" password=\"p\"/>\n" +
                "  </UserCredential>\n" +
                "</Valdero>\n");
            return path;
        }

        [Fact]
        public void HandWrittenFileWithCredentialLoads()
        {
            // The type name is resolved in the Valdero assembly, and the nested UserCredentials
            // element becomes the credential object.
            Configuration conf = Configuration.GetConfiguration(WriteFile("Valdero.Security.UserCredentials"));

            Assert.Equal(new Uri("tcp://127.0.0.1:9090/Valdero"), conf.SchedulerUri);
            Assert.Equal(ResubmitMode.MANUAL, conf.ResubmitMode);
            Assert.Equal(250, conf.PollingTime);
            UserCredentials credential = Assert.IsType<UserCredentials>(conf.UserCredential);
            Assert.Equal("u", credential.Username);
            Assert.Equal("p", credential.Password);
        }

        [Fact]
        public void SavedConfigurationLoadsBackEqual()
        {
            Configuration conf = new Configuration();
            conf.SchedulerUri = new Uri("tcp://127.0.0.1:9191/Valdero");
            conf.UserCredential = new UserCredentials("alice", "secret");
            conf.ResubmitMode = ResubmitMode.MANUAL;
            conf.SingleSubmission = false;
            conf.AddLegacyRequirement("Vendor", "Solver", 2, 1);
            string path = Path.Combine(dir, "saved.xml");

            conf.Save(path);
            Configuration loaded = Configuration.GetConfiguration(path);

            // The whole configuration must compare equal; SingleSubmission and the legacy
            // requirement are also checked on their own.
            Assert.Equal(conf, loaded);
            Assert.False(loaded.SingleSubmission);
            Assert.Equal(conf.LegacyRequirement, loaded.LegacyRequirement);
        }

        [Fact]
        public void UnknownCredentialTypeIsRefused()
        {
            // Same file as the loading test, except the credential type cannot be resolved.
            string path = WriteFile("Valdero.Security.NoSuchCredential");

            Exception e = Assert.ThrowsAny<Exception>(() => Configuration.GetConfiguration(path));
            // XmlSerializer wraps what ReadXml throws.
            Assert.IsType<XmlException>(e.InnerException);
        }

        [Fact]
        public void MissingFileThrowsFileNotFound()
        {
            // Here the missing file throws FileNotFoundException directly, not wrapped.
            Assert.Throws<FileNotFoundException>(() => Configuration.GetConfiguration(Path.Combine(dir, "none.xml")));
        }
    }
}
