using System;
using System.Linq;
using System.Xml;

namespace Valdero.Licensing
{
    /// <summary>
    /// Utility class for generating and reading the signature for Valdero licenses.
    /// </summary>
    public static class SecureLicenseUtil
    {
        /// <summary>
        /// Appends the given signature to the given license document.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <param name="signature">The signature.</param>
        public static void AppendSignature(XmlDocument license, String signature)
        {
            // The signature goes last under the root. ReadSignature and RemoveSignature take the
            // first Signature element anywhere in the document.
            XmlElement signatureNode = license.CreateElement("Signature");
            signatureNode.InnerText = signature;

            license.DocumentElement.AppendChild(signatureNode);
        }

        /// <summary>
        /// Removes the signature from the given document.
        /// </summary>
        /// <param name="license">The license.</param>
        public static void RemoveSignature(XmlDocument license)
        {
            // Throws if there is no Signature element, or if the first one is not a direct child
            // of the root.
            license.DocumentElement.RemoveChild(license.GetElementsByTagName("Signature")[0]);
        }

        /// <summary>
        /// Reads the signature from the given license document.
        /// </summary>
        /// <param name="license">The license.</param>
        /// <returns></returns>
        public static String ReadSignature(XmlDocument license)
        {
            // With no Signature element the indexer yields null and InnerText throws
            // NullReferenceException.
            return license.GetElementsByTagName("Signature")[0].InnerText;
        }
    }
}
