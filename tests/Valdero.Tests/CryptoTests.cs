/*
 * Checks the AES helpers, the password-based file encryption in CryptoUtil, and RSA signatures
 * made from .snk key blobs. Each part covers a round trip and the failures that matter: a wrong
 * key or password, tampered data, and missing or unsuitable key files. AssertNotRecovered lets a
 * wrong-key decrypt either throw CryptographicException or return other bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Valdero.Cryptography;
using Valdero.Security.Cryptography;
using Xunit;

namespace Valdero.Tests
{
    public class CryptoTests : TempDirTest
    {
        private static readonly byte[] Plain = System.Text.Encoding.UTF8.GetBytes("The quick brown fox jumps over the lazy dog.");

        /// <summary>A wrong key either fails the padding check or yields other bytes.</summary>
        private static void AssertNotRecovered(Func<byte[]> decrypt, byte[] expected)
        {
            // The padding check can pass by chance with a wrong key, so getting different bytes
            // back is also accepted.
            try { Assert.NotEqual(expected, decrypt()); }
            catch (CryptographicException) { }
        }

        [Fact]
        public void Aes_RoundTrip_WrongKeyFails_KeySizeRule()
        {
            byte[] key = AESCryptoUtil.GenerateKey(), iv = AESCryptoUtil.GenerateIV();
            byte[] cipher = AESCryptoUtil.Encrypt(Plain, key, iv);
            Assert.Equal(Plain, AESCryptoUtil.Decrypt(cipher, key, iv));
            AssertNotRecovered(() => AESCryptoUtil.Decrypt(cipher, AESCryptoUtil.GenerateKey(), iv), Plain);
            // A 16-byte key passes and a 20-byte key does not.
            Assert.True(AESCryptoUtil.ValidateKey(new byte[16]));
            Assert.False(AESCryptoUtil.ValidateKey(new byte[20]));
        }

        [Fact]
        public void CryptoUtil_FileRoundTrip_FreshIv_WrongPasswordAndMissingFileFail()
        {
            string src = T("plain"), a = T("a"), b = T("b"), dec = T("out");
            var content = new byte[3000];                 // several 1 KB chunks
            // Seed 3 makes the content the same on every run.
            new Random(3).NextBytes(content);
            File.WriteAllBytes(src, content);
            CryptoUtil.Encrypt(src, a, "s3cret");
            CryptoUtil.Encrypt(src, b, "s3cret");
            // The same file and password must give different output each time, so each call uses a
            // fresh IV.
            Assert.NotEqual(File.ReadAllBytes(a), File.ReadAllBytes(b));
            CryptoUtil.Decrypt(b, dec, "s3cret");
            Assert.Equal(content, File.ReadAllBytes(dec));
            // A wrong password must not reproduce the content, whether Decrypt throws or writes
            // other bytes.
            AssertNotRecovered(() => { CryptoUtil.Decrypt(a, dec, "wrong"); return File.ReadAllBytes(dec); }, content);
            Assert.Throws<FileNotFoundException>(() => CryptoUtil.Decrypt(T("none"), dec, "p"));
        }

        [Fact]
        public void Rsa_SnkKeysSignAndVerify_TamperingAndBadKeysFail()
        {
            // ExportCspBlob(true) includes the private key, and false gives the public part only.
            var rsa = new RSACryptoServiceProvider(1024);
            File.WriteAllBytes(T("k.snk"), rsa.ExportCspBlob(true));
            File.WriteAllBytes(T("pub.snk"), rsa.ExportCspBlob(false));
            string priv = RSACryptoUtil.ReadPrivateKey(T("k.snk"));
            string pub = RSACryptoUtil.ReadPublicKey(T("k.snk"));
            // The public key read from the full blob must equal the one read from the public-only
            // blob.
            Assert.Equal(pub, RSACryptoUtil.ReadPublicKey(T("pub.snk")));

            string sig = RSACryptoUtil.CreateSignature(priv, Plain);
            Assert.True(RSACryptoUtil.VerifySignature(pub, Plain, sig));
            byte[] data = (byte[])Plain.Clone();
            // Flipping one bit of the data must break verification.
            data[0] ^= 1;
            Assert.False(RSACryptoUtil.VerifySignature(pub, data, sig));
            byte[] s = Convert.FromBase64String(sig);
            // Flipping one bit inside the decoded signature must break it too.
            s[5] ^= 0x40;
            Assert.False(RSACryptoUtil.VerifySignature(pub, Plain, Convert.ToBase64String(s)));

            // A public-only key can neither sign nor be read as a private key.
            Assert.ThrowsAny<CryptographicException>(() => RSACryptoUtil.CreateSignature(pub, Plain));
            Assert.ThrowsAny<CryptographicException>(() => RSACryptoUtil.ReadPrivateKey(T("pub.snk")));
            Assert.Throws<FileNotFoundException>(() => RSACryptoUtil.ReadPrivateKey(T("missing.snk")));
        }
    }
}
