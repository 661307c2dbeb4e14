/*
 * Builds and caches a single AES channel encryptor from a configured key.
 */
namespace Valdero.Security
{
    public class AESChannelEncryptorFactory : IChannelEncryptorFactory
    {
        private byte[] key;
        public byte[] Key
        {
            get { return key;}
            set { key = value; }
        }

        private IChannelEncryptor aesChannelEncryptor = null;
        public IChannelEncryptor CreateChannelEncryptor()
        {
            // The encryptor is built on the first call and reused after that, so setting Key later
            // does not change it. With no key the call throws and caches nothing, so a later call
            // can still succeed once Key is set.
            if (null == aesChannelEncryptor)
            {
                if (null != key)
                    aesChannelEncryptor = new AESChannelEncryptor(key);
                else
                    throw new ChannelEncryptorException("AESChannelEncryptorFactory, a secret key was not specified.");
            }
            return aesChannelEncryptor;
        }
    }
}
