using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Security.Cryptography;

using Valdero.Security;
using Valdero.Licensing.Properties;
using Valdero.Security.Cryptography;

namespace Valdero.Licensing
{
	/// <summary>
	/// Represents a secure, limited Valdero license.
	/// </summary>
	internal class SecureLimitedLicense : ILicenseSpecification
	{

		public int MaxMasterNodes { get { return license.MaxMasterNodes; } }

		/// <summary>
		/// A new dictionary is built on every read. A duplicate item name makes Add throw
		/// ArgumentException.
		/// </summary>
		public Dictionary<string,string> LicenseMetadata
		{
			get
			{
				Dictionary<String, String> metaData = new Dictionary<string, string>();
				foreach (MetaDataItem item in this.license.MetaData)
				{
					metaData.Add(item.Name, item.Value);
				}
				return metaData;
			}
		}

		public int MaxWorkerNodes { get { return license.MaxWorkerNodes; } }

		public IList<string> MACAddresses { get { return license.MACAddresses; } }

		//this is the public key for the Valdero licensing infrastructure.
		private String publicKey = @"<RSAKeyValue><Modulus>vThlyAyQJUfctIvFD6W7XWwOjttKX17Frctc4WeNCMWEvAqUaupCmg89+aVkg6HrERkfVSD7iQ7x5yKIbIrdymbkzQWVb44ii8Ebv0PeO258IC6uel8ywd8o3qEBJex09wFZmnC4H3RAQgPJFDQqa/hphX3WtPsw9fiVD/a/GXU=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		private String licenseKeyFile;
		private LicenseHolder license;

		/// <summary>
		/// Throws if the file cannot be decrypted or parsed, the signature fails, or the expiry
		/// date has passed. The factory treats any of these as no license.
		/// </summary>
		public SecureLimitedLicense(String licenseKeyFile)
		{
			this.licenseKeyFile = licenseKeyFile;
			this.license = GetLicenseSpecification();

			// Compared with local time, so the license stops working at the exact ExpiryDate
			// instant, not at the end of that day.
			if (this.license.ExpiryDate < DateTime.Now)
			{
				throw new Exception("License expired on " + this.license.ExpiryDate.ToString("D"));
			}
		}

        /// <summary>
        /// Gets the license specification in this file.
        /// The license is stored encrypted and is decrypted on the fly for use.
        /// </summary>
        /// <returns>The license configuration stored in the file in a <see cref="LicenseHolder"/> instance.</returns>
		private LicenseHolder GetLicenseSpecification()
		{
            // read proper bytes
			Byte[] licenseBytes = IOUtil.ReadByteArrayFromFile(licenseKeyFile);
			// Key and IV come from embedded resources and must match those used to encrypt the
			// file.
			Byte[] key = Convert.FromBase64String(Resources.LicenseFileProtectionKey);
			Byte[] iv = Convert.FromBase64String(Resources.LicenseFileProtectionIV);

            // decrypt
			Byte[] decryptedBytes = AESCryptoUtil.Decrypt(licenseBytes, key, iv);
			String licenseXml = Encoding.UTF8.GetString(decryptedBytes);

            // get the signature and then remove
            XmlDocument doc = XmlUtil.ConvertStringToXml(licenseXml);
            // Read before removal, because the signature covers the XML without its Signature
            // element. The document is then re-serialized so the verified bytes match the signed
            // ones.
            String signature = SecureLicenseUtil.ReadSignature(doc);
            SecureLicenseUtil.RemoveSignature(doc);

            // get final string
			licenseXml = XmlUtil.ConvertXmlToString(doc);

            // verify signature
            if (!RSACryptoUtil.VerifySignature(this.publicKey, Encoding.UTF8.GetBytes(licenseXml), signature))
            {
                throw new InvalidLicenseException("Invalid license signature");
            }
			
            // deserialize
            XmlSerializer serializer = new XmlSerializer(typeof(LicenseHolder));
			// Deserialized from the same string that was verified, so only signed content fills
			// the holder.
			return (LicenseHolder) serializer.Deserialize(new StringReader(licenseXml));
		}        
	}

    /// <summary>
    /// Represents an error in an invalid Valdero license
    /// </summary>
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(String message) : base(message)
        {
        }
    }
}
