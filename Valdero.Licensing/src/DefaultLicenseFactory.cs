/*
 * Chooses the license the service runs under. It loads the license file next to the executing
 * assembly as a SecureLimitedLicense and accepts it only if it lists no MAC addresses or one
 * matches a local network adapter. Any load failure, such as an expired license or a bad
 * signature, is logged and, like a missing file or no match, falls back to DefaultLimitedLicense.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;

using Valdero.PAL;

namespace Valdero.Licensing
{
    /// <summary>
    /// Default Valdero license factory
    /// </summary>
    internal class DefaultLicenseFactory : LicenseFactory 
    {
        private static readonly Logger logger = new Logger();

        /// <summary>
        /// Gets the proper, signed license
        /// </summary>
        /// <returns></returns>
        public override ILicenseSpecification GetLicense()
        {
            // get the license from the license file in 
            // the same directory as the current assembly
            string licensePath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                Constants.LicenseFileName);

            if (File.Exists(licensePath))
            {
                try
                {
                    // The constructor decrypts the file, verifies its signature and throws if the
                    // expiry date has passed, so each of these failures lands in the catch below.
                    SecureLimitedLicense license = new SecureLimitedLicense(licensePath);
                    // if we have to check the MAC addresses
                    if (license.MACAddresses != null && license.MACAddresses.Count > 0)
                    {
                        IHardwareInfo hi = Hardware.Instance;

                        IList<string> macAddresses = hi.GetNetworkAdapterAddresses();

                        foreach (string macAddress in macAddresses)
                        {
                            if (ContainsMACAddress(license.MACAddresses, macAddress))
                            {
                                return license;
                            }
                        }
                    }
                    else
                    {
                        return license;
                    }
                }
                catch (Exception ex)
                {
                    logger.Info("Error reading license file: " + ex.Message);
                }
            }

            // Reached when the file is missing, loading threw, or no adapter address matched the
            // license list.
            return new DefaultLimitedLicense();
        }

        private bool ContainsMACAddress(IList<string> macAddresses, string macAddress)
        {
            Regex regex = new Regex("[^0-9a-fA-F]");
            // Every non-hex character becomes ':', so "00-1A-2B" and "00:1A:2B" both compare as
            // "00:1A:2B"; letter case is not normalized, so "aa" and "AA" still differ.
            macAddress = regex.Replace(macAddress, ":");

            foreach (string s in macAddresses)
            {
                string address = regex.Replace(s, ":");
                if (address == macAddress) return true;
            }

            return false;
        }
    }
}
