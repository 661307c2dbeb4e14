using System;
using System.Security.Cryptography;
using System.IO;

namespace Valdero.Security.Cryptography
{
    /// <summary>
    /// 	This class implements some common cryptographic operation
    /// using RSA encryption. Such operations includes creating and
    /// retrieving public and private key and geneation and validation of
    /// RSA signatures
    /// </summary>
    public static class RSACryptoUtil
    {
        /// <summary>
        /// 	Reads the private RSA key from the content of the specified strong key file (.snk file).
        /// </summary>
        /// <param name="snkFile">The snk file from which to load the private key.</param>
        /// <returns></returns>
        public static string ReadPrivateKey(string snkFile)
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            // A full .snk is a CryptoAPI key blob holding both halves of the pair.
            // ToXmlString(true) throws if the blob has no private part.
            provider.ImportCspBlob(File.ReadAllBytes(snkFile));
            // The returned XML includes the private parameters. This is the key form
            // CreateSignature needs.
            return provider.ToXmlString(true);
        }

        /// <summary>
        /// 	Reads the public RSA key from the content of the specified strong key file (.snk file).
        /// 	Such file contains also the private key which is discarded in this case.
        /// </summary>
        /// <param name="snkFile">The snk file from which to load the private key.</param>
        /// <returns></returns>
        public static string ReadPublicKey(string snkFile)
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            provider.ImportCspBlob(File.ReadAllBytes(snkFile));
            // False omits the private parameters, leaving modulus and exponent. This is the form
            // VerifySignature needs.
            return provider.ToXmlString(false);
        }

        /// <summary>
        /// 	Creates a signature using the key passed as input and uding the 
        ///     data as source of bytes. The signature are generated using SHA1 algorithm.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static string CreateSignature(string key, byte[] data)
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
            provider.FromXmlString(key);
            // PKCS#1 v1.5 signature over the SHA-1 hash, returned as Base64. A public-only key
            // makes SignData throw.
            return Convert.ToBase64String(provider.SignData(data, new SHA1CryptoServiceProvider()));
        }

        /// <summary>
        /// 	Verifies the RSA signature passed as input using the specified key and the specified data.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="data">The data.</param>
        /// <param name="signature">The signature.</param>
        /// <returns>
        /// 	<c>true</c> if [is signature valid] [the specified key]; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="T:System.Security.Cryptography.CryptographicException"> happens when the specified key is corrupted or wrong.</exception>
        public static bool VerifySignature(string key, byte[] data, string signature)
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
                        
            provider.FromXmlString(key);
            // A signature that is not valid Base64 throws FormatException instead of returning
            // false.
            return provider.VerifyData(data, new SHA1CryptoServiceProvider(), Convert.FromBase64String(signature));
               
        }




    }
}
