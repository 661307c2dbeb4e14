using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Valdero.Security.Cryptography
{
    /// <summary>
    /// 	This implements an AES algorithm to perform encryption of data. 
    /// </summary>
    public class AESCryptoServiceProvider : SymmetricAlgorithm
    {
        /// <summary>
        /// 	Transient key.
        /// </summary>
        private byte[] key;
        /// <summary>
        /// 	Transient Initialization Vector.
        /// </summary>
        private byte[] iv;

        /// <summary>
        /// 	Gets or sets the block cipher key. This field is transient.
        /// </summary>
        /// <value></value>
        public override byte[] Key
        {
            // Unlike the base class getter, this never generates a key. It stays null until set or
            // GenerateKey runs.
            get { return this.key; }
            set { this.key = value; }
        }

        /// <summary>
        /// Gets or sets the initialization vector (IV) for the symmetric algorithm.
        /// This field is transient.
        /// </summary>
        /// <value></value>
        public override byte[] IV
        {
            get
            {
                // Likewise null until set or GenerateIV runs. Setting it does not change the inner
                // algorithm.
                return this.iv;
            }
            set
            {
                this.iv = value;
            }
        }

        /// <summary>
        /// 	Generates a random initialization vector (IV) to use for the algorithm.
        /// </summary>
        public override void GenerateIV()
        {
            // The inner algorithm keeps its default 128-bit block, so the generated IV is 16
            // bytes. CryptoUtil reads exactly 16.
            this.rijndaelAlgorithm.GenerateIV();
            IV = this.rijndaelAlgorithm.IV;
        }

        /// <summary>
        /// 	Generates a random key to use for the algorithm.
        /// </summary>
        public override void GenerateKey()
        {
            // The inner default key size is 256 bits, so the generated key is 32 bytes.
            this.rijndaelAlgorithm.GenerateKey();
            Key = this.rijndaelAlgorithm.Key;
        }

        /// <summary>
        /// 	Gets the key sizes, in bits, that are supported by the symmetric algorithm.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// 	An array that contains the key sizes, in bits, that are supported by the algorithm.
        /// </returns>
        public override KeySizes[] LegalKeySizes
        {
            get
            {
                // Taken from the inner algorithm: 128, 192 or 256 bits. The base ValidKeySize
                // checks against these.
                return this.rijndaelAlgorithm.LegalKeySizes;
            }
        }

        /// <summary>
        /// 	Creates a symmetric encryptor object using the current key and the specified initialization vector (IV).
        /// </summary>
        /// <param name="rgbKey">The secret key to use for the symmetric algorithm.</param>
        /// <param name="rgbIV">The initialization vector to use for the symmetric algorithm.</param>
        /// <returns>
        /// 	A symmetric encryptor object.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// 	<paramref name="rgbKey">rgbKey</paramref> is null.
        /// </exception>
        /// <exception cref="T:System.Security.Cryptography.CryptographicException">
        /// 	The legal key size could not be determined.
        /// </exception>
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            // Uses only the arguments, with the inner defaults of CBC mode and PKCS7 padding.
            // Mode, Padding and BlockSize set on this wrapper are not forwarded.
            return this.rijndaelAlgorithm.CreateEncryptor(rgbKey, rgbIV);
        }

        /// <summary>
        /// 	Creates a symmetric AES decryptor object using the specified key and initialization vector (IV).
        /// </summary>
        /// <param name="rgbKey">The secret key to use for the symmetric algorithm.</param>
        /// <param name="rgbIV">The initialization vector to use for the symmetric algorithm.</param>
        /// <returns>
        /// 	A symmetric decryptor object.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// 	<paramref name="rgbKey">rgbKey</paramref> is null.<br/>
        /// </exception>
        /// <exception cref="T:System.Security.Cryptography.CryptographicException">
        /// 	The legal key size could not be determined.<br/>
        /// -or- <br/>
        /// 	<paramref name="rgbIV">rgbIV</paramref> is neither null nor a valid initialization vector for the algorithm.
        /// </exception>
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            return this.rijndaelAlgorithm.CreateDecryptor(rgbKey, rgbIV);
        }

        /// <summary>
        /// 	 Transient AES algorithm.
        /// </summary>
        private RijndaelManaged rijndaelAlgorithm = new RijndaelManaged();

    }
}
