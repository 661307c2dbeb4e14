/*
 * Encrypts channel payloads with AES under one fixed key. Each result is framed as a fresh IV
 * followed by the ciphertext, so Decrypt can recover the IV from the same buffer.
 */
using Valdero.Security.Cryptography;
using System;

namespace Valdero.Security
{
    public class AESChannelEncryptor : IChannelEncryptor
    {
        private byte[] key;

        public AESChannelEncryptor(byte[] secretEncryptionKey)
        {
            this.key = secretEncryptionKey;
        }

        public byte[] Encrypt(byte[] data)
        {
            // A new IV on every call makes two encryptions of the same bytes differ. The IV is
            // sent in clear at the front of the output, and only the key stays secret.
            byte[] iv = AESCryptoUtil.GenerateIV();
            byte[] encryptedData = AESCryptoUtil.Encrypt(data, this.key, iv);

            byte[] channelData = new byte[iv.Length + encryptedData.Length];
            Array.Copy(iv, channelData, iv.Length);
            Array.Copy(encryptedData, 0, channelData, iv.Length, encryptedData.Length);
            return channelData;
        }

        public byte[] Decrypt(byte[] channelData)
        {
            byte[] iv;
            byte[] encryptedData;
            ExtractIVAndData(channelData, out iv, out encryptedData);
            byte[] decryptedData= AESCryptoUtil.Decrypt(encryptedData, this.key, iv);
            return decryptedData;
        }

        private void ExtractIVAndData(byte[] channelData, out byte[] IV, out byte[] data)
        {
            // The split assumes a 16-byte IV prefix, so it only round-trips when GenerateIV
            // returns 16 bytes. A buffer shorter than 16 bytes gives a negative length here and
            // the allocation throws.
            IV = new byte[16];
            data = new byte[channelData.Length - IV.Length];
            Array.Copy(channelData, IV, IV.Length);
            Array.Copy(channelData, IV.Length, data, 0, data.Length);
        }
    }
}
