using System.Security.Cryptography;
using System.IO;
using System.Text;
using Valdero.Security.Cryptography;

namespace Valdero.Cryptography
{
    /// <summary>
    /// Class CryptoUtil definition. 
    /// Utility class for encrypting files with a key derived from a password.
    /// </summary>
    public static class CryptoUtil
    {

        /// <summary>
        /// Encrypts the file.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="targetFile">The target file.</param>
        /// <param name="password">The password.</param>
        public static void Encrypt(string sourceFile, string targetFile, string password)
        {
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("Cannot find file to encrypt", sourceFile);
            }

            // SHA-256 of the UTF-8 password is always 32 bytes, so AES-256. The same password
            // always gives the same key, and a null password throws.
            byte[] key = GenerateKey(password);
            
            // A fresh IV per call makes the same file and password encrypt differently each time.
            byte[] IV = AESCryptoUtil.GenerateIV();
            
            FileStream istream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read);
            // FileMode.Create truncates an existing target. The file layout is the 16-byte IV
            // followed by the ciphertext.
            FileStream ostream = new FileStream(targetFile, FileMode.Create, FileAccess.Write);
            
            //  write the IV at the beginning
            ostream.Write(IV, 0, IV.Length);
            
            try
            {
                AESCryptoUtil.Encrypt(istream, ostream, key, IV);
            }
            finally
            {
                // The streams may already be closed by the CryptoStream. Close again has no
                // effect, and these calls also cover the exception path.
                istream.Close();
                ostream.Close();
            }
        }

        /// <summary>
        /// Decrypts the file.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="targetFile">The target file.</param>
        /// <param name="password">The password.</param>
        public static void Decrypt(string sourceFile, string targetFile, string password)
        {
            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("Cannot find file to decrypt", sourceFile);
            }

            // A wrong password is not detected up front. It shows up later as a
            // CryptographicException or as wrong output.
            byte[] key = GenerateKey(password);

            FileStream istream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read);
            // The target is created and truncated before decryption starts, so it is left partial
            // when decryption fails.
            FileStream ostream = new FileStream(targetFile, FileMode.Create, FileAccess.Write);
            
            //  read the IV at the beginning
            byte[] IV = new byte[16];
            // Must match the 16 bytes Encrypt wrote first. This leaves istream positioned at the
            // ciphertext.
            istream.Read(IV, 0, IV.Length);
            
            try
            {
                AESCryptoUtil.Decrypt(istream, ostream, key, IV);
            }
            finally
            {
                istream.Close();
                ostream.Close();
            }
        }

        /// <summary>
        /// Generates the key by hashing the password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        private static byte[] GenerateKey(string password)
        {
            SHA256Managed sha256 = new SHA256Managed();
            byte[] key = sha256.ComputeHash(Encoding.UTF8.GetBytes(password));

            return key;
        }

    }

}
