namespace Valdero.Security
{
    /// <summary>
    /// This interface provides methods to create a default encryptor for an
    /// authenticated connection to the Valdero backend.
    /// </summary>
    public interface IChannelEncryptorFactory
    {
        /// <summary>
        /// Gets or sets the key used by the channel encryptor.
        /// The key should be generated at login.
        /// </summary>
        byte[] Key { get; set; }

        /// <summary>
        /// Create the IChannelEncryptor for the Valdero connection.
        /// </summary>
        /// <returns></returns>
        IChannelEncryptor CreateChannelEncryptor();
    }
}
