namespace Valdero.Security
{
    /// <summary>
    /// This interface provides methods to encrypt data to be placed in a message
    /// and the decryption of data being received from a message.
    /// </summary>
    public interface IChannelEncryptor
    {
        /// <summary>
        /// Encrypt the given data.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        byte[] Encrypt(byte[] data);

        /// <summary>
        /// Decrypt the given data.
        /// </summary>
        /// <param name="encryptedData"></param>
        /// <returns></returns>
        byte[] Decrypt(byte[] encryptedData);
    }
}
