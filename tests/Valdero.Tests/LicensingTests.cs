using System;
using System.IO;
using Valdero.Licensing;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// Both tests use the licence file beside Valdero.Licensing.dll, so they live in one class
    /// and never run at the same time.
    /// </summary>
    public class LicensingTests
    {
        private static string LicensePath
        {
            get
            {
                string dir = Path.GetDirectoryName(typeof(LicenseService).Assembly.Location);
                return Path.Combine(dir, Valdero.Licensing.Constants.LicenseFileName);
            }
        }

        [Fact]
        public void NoLicenseFile_GivesDefaultOneMasterOneWorker()
        {
            File.Delete(LicensePath);

            LicenseService service = new LicenseService();

            Assert.Equal(1, service.GetMaxMasterNodes());
            Assert.Equal(1, service.GetMaxWorkerNodes());
            Assert.Null(service.GetLicenseMetadata());
        }

        [Fact]
        public void TamperedLicenseFile_IsRefusedAndDefaultApplies()
        {
            // A licence that claims 50 masters and workers, with a made-up signature and not
            // encrypted with the (unshipped) licence key.
            string xml = "<?xml version=\"1.0\"?><LicenseHolder><SerialNo>X</SerialNo>"
                + "<MaxMasterNodes>50</MaxMasterNodes><MaxWorkerNodes>50</MaxWorkerNodes>"
                + "<ExpiryDate>2999-01-01T00:00:00</ExpiryDate>"
                + "<Signature>" + Convert.ToBase64String(new byte[128]) + "</Signature></LicenseHolder>";
            File.WriteAllText(LicensePath, xml);
            try
            {
                LicenseService service = new LicenseService();

                Assert.Equal(1, service.GetMaxMasterNodes());
                Assert.Equal(1, service.GetMaxWorkerNodes());
                Assert.Null(service.GetLicenseMetadata());
            }
            finally
            {
                File.Delete(LicensePath);
            }
        }
    }
}
