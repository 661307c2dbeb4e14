/*
 * Encrypts and decrypts configuration bytes through AESCryptoUtil, using a key and IV decoded from
 * base64 resource strings. Both methods decode the same two resources. DecryptConfigurationData
 * therefore reverses EncryptConfigurationData as long as those resources stay unchanged.
 */
using Valdero.Security.Cryptography;
using System;
using Valdero.Runtime.Common.Properties;
namespace Valdero.Runtime.Common {
    public class ConfigurationProtectionUtil
    {
        public static byte[] EncryptConfigurationData(byte[] data)
        {
            // The key and IV are decoded again on every call; a resource that is not valid base64
            // makes Convert.FromBase64String throw FormatException here.
            byte[] key = Convert.FromBase64String(Resources.ConfigurationEncryptionKey);
            byte[] iv = Convert.FromBase64String(Resources.ConfigurationEncryptionIV);

            byte[] res = AESCryptoUtil.Encrypt(data, key, iv);
            return res;
        }

        public static byte[] DecryptConfigurationData(byte[] data)
        {
            byte[] key = Convert.FromBase64String(Resources.ConfigurationEncryptionKey);
            byte[] iv = Convert.FromBase64String(Resources.ConfigurationEncryptionIV);

            byte[] res = AESCryptoUtil.Decrypt(data, key, iv);
            return res;
        }
    }
}
