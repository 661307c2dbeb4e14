using System;
using System.Security.Cryptography;
using System.IO;

namespace Valdero.Security.Cryptography
{
    /// <summary>
    /// 	This class implements some utility method for encrypting and decrypting data
    /// using the AES symmetric encryption algorithm.
    /// </summary>
    public class AESCryptoUtil
    {
        /// <summary>
        /// 	Geneates and retrieves a new IV for the internal AES algorithm.
        /// </summary>
        /// <returns></returns>
        public static byte[] GenerateIV()
        {
            AESCryptoServiceProvider algorithm = new AESCryptoServiceProvider();
            // Each call builds a fresh instance, so every result is a new random 16-byte IV.
            algorithm.GenerateIV();
            return algorithm.IV;
        }

        /// <summary>
        /// 	Generates and retrieves a new key for the internal AES algorithm.
        /// </summary>
        /// <returns></returns>
        public static byte[] GenerateKey()
        {
            AESCryptoServiceProvider algorithm = new AESCryptoServiceProvider();
            algorithm.GenerateKey();
            // A new random 32-byte key per call.
            return algorithm.Key;
        }

        public static bool ValidateKey(byte[] key)
        {
            AESCryptoServiceProvider algorithm = new AESCryptoServiceProvider();
            // Bytes to bits: keys of 16, 24 or 32 bytes pass. A null key throws.
            return algorithm.ValidKeySize(key.Length * 8);
        }

        /// <summary>
        /// 	Encrypts the specified bytes and returns the resulting bytes.
        /// </summary>
        /// <param name="data">The data to encrypt.</param>
        /// <param name="key">The key.</param>
        /// <param name="IV">The IV.</param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] IV)
        {
            AESCryptoServiceProvider algorithm = new AESCryptoServiceProvider();
            ICryptoTransform encryptor = algorithm.CreateEncryptor(key, IV);
            MemoryStream cryptedStreamData = new MemoryStream();
            // Disposing the CryptoStream writes the final padded block, so ToArray must follow the
            // using block. Example: 20 input bytes give 32 output bytes, and 16 give 32.
            using (CryptoStream csEncrypt = new CryptoStream(cryptedStreamData, encryptor, CryptoStreamMode.Write))
            {
                using (BinaryWriter bwEncrypt = new BinaryWriter(csEncrypt))
                {
                    // Writes the raw bytes without a length prefix.
                    bwEncrypt.Write(data);
                }
            }
            return cryptedStreamData.ToArray();

        }

        /// <summary>
        /// 	Encrypts the specified input stream and writes the resulting bytes in the output stream.
        /// </summary>
        /// <param name="istream">The istream.</param>
        /// <param name="ostream">The ostream.</param>
        /// <param name="key">The key.</param>
        /// <param name="IV">The IV.</param>
        public static void Encrypt(Stream istream, Stream ostream, byte[] key, byte[] IV)
        {
            AESCryptoServiceProvider algorithm = new AESCryptoServiceProvider();
            ICryptoTransform encryptor = algorithm.CreateEncryptor(key, IV);
            // Disposing the CryptoStream writes the last block and also closes ostream. The caller
            // cannot write to it afterwards.
            using (CryptoStream csEncrypt = new CryptoStream(ostream, encryptor, CryptoStreamMode.Write))
            {
                byte[] data = new byte[1024];
                int readed = 0;
                while ((readed = istream.Read(data, 0, data.Length)) != 0)
                {
                    csEncrypt.Write(data, 0, readed);
                }

            }

        }
        /// <summary>
        /// 	Decrypts the bytes passed as input and returns the bytes in arrays.
        /// </summary>
        /// <param name="data">The data to decrypt.</param>
        /// <param name="key">The key.</param>
        /// <param name="IV">The IV.</param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] data, byte[] key, byte[] IV)
        {
            AESCryptoServiceProvider algorithm = new AESCryptoServiceProvider();
            ICryptoTransform decryptor = algorithm.CreateDecryptor(key, IV);
            int readed = 0;
            // Plaintext is never longer than its ciphertext, so data.Length bytes always suffice.
            byte[] buffer = new byte[data.Length];

            using (MemoryStream memoryStream = new MemoryStream(data))
            {
                using (CryptoStream csDecrypt = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                {
                    using (BinaryReader bwDecrypt = new BinaryReader(csDecrypt))
                    {
                        // A wrong key or IV usually surfaces here as a CryptographicException from
                        // the padding check.
                        readed = bwDecrypt.Read(buffer, 0, data.Length);

                    }
                }

            }
            byte[] decrypted = new byte[readed];
            // Trims to the bytes actually read. For example, 32 bytes of ciphertext from 20 bytes
            // of plaintext give 20.
            Array.Copy(buffer, decrypted, readed);
            return decrypted;
        }

        /// <summary>
        /// 	Decrypts the specified input stream and writes the decrypted bytes into the output stream.
        /// </summary>
        /// <param name="istream">The istream.</param>
        /// <param name="ostream">The ostream.</param>
        /// <param name="key">The key.</param>
        /// <param name="IV">The IV.</param>
        public static void Decrypt(Stream istream, Stream ostream, byte[] key, byte[] IV)
        {
            AESCryptoServiceProvider algorithm = new AESCryptoServiceProvider();
            ICryptoTransform decryptor = algorithm.CreateDecryptor(key, IV);

            // Disposing the CryptoStream also closes istream. A padding failure throws on the
            // final read.
            using (CryptoStream csDecrypt = new CryptoStream(istream, decryptor, CryptoStreamMode.Read))
            {
                byte[] data = new byte[1024];
                int readed = 0;
                while ((readed = csDecrypt.Read(data, 0, data.Length)) != 0)
                {
                    ostream.Write(data, 0, readed);
                }
            }

        }
    }
}
