using System;
using System.Security.Cryptography;

namespace Valdero.Security
{
    /// <summary>
    /// Makes and checks the message authentication codes of secured channel messages. A code is
    /// the time it was made followed by an HMAC-SHA256 of that time and the message's encrypted
    /// payload under the key shared by the nodes, so only a peer that holds the same key makes a
    /// code that checks, and only for that payload.
    /// </summary>
    public class MACAuthenticator
    {
        private const int StampLength = 8;
        private static readonly MACAuthenticator instance = new MACAuthenticator();
        private static byte[] sharedKey = new byte[0];

        /// <summary>
        /// Gets or sets the secret key shared by the nodes and clients of a secure system.
        /// </summary>
        public static byte[] SharedKey
        {
            get { return sharedKey; }
            set { sharedKey = value ?? new byte[0]; }
        }

        public static MACAuthenticator GetMACAuthenticator()
        {
            return instance;
        }

        /// <summary>
        /// Makes a new code for the payload under the shared key.
        /// </summary>
        public byte[] GetMAC(byte[] payload)
        {
            byte[] stamp = BitConverter.GetBytes(DateTime.UtcNow.Ticks);
            byte[] hash = Hash(stamp, payload);
            byte[] mac = new byte[StampLength + hash.Length];
            Buffer.BlockCopy(stamp, 0, mac, 0, StampLength);
            Buffer.BlockCopy(hash, 0, mac, StampLength, hash.Length);
            return mac;
        }

        /// <summary>
        /// Tells whether the code was made for the payload under the shared key.
        /// </summary>
        public bool CheckMAC(byte[] mac, byte[] payload)
        {
            if (mac == null || mac.Length <= StampLength)
            {
                return false;
            }
            byte[] stamp = new byte[StampLength];
            Buffer.BlockCopy(mac, 0, stamp, 0, StampLength);
            byte[] hash = Hash(stamp, payload);
            if (mac.Length != StampLength + hash.Length)
            {
                return false;
            }
            int diff = 0;
            for (int i = 0; i < hash.Length; i++)
            {
                diff |= hash[i] ^ mac[StampLength + i];
            }
            return diff == 0;
        }

        private static byte[] Hash(byte[] stamp, byte[] payload)
        {
            payload = payload ?? new byte[0];
            byte[] data = new byte[stamp.Length + payload.Length];
            Buffer.BlockCopy(stamp, 0, data, 0, stamp.Length);
            Buffer.BlockCopy(payload, 0, data, stamp.Length, payload.Length);
            using (HMACSHA256 hmac = new HMACSHA256(sharedKey))
            {
                return hmac.ComputeHash(data);
            }
        }
    }
}
