/*
 * Process-wide holder for the encryptor factory that secured channel messages use. It must be set
 * before any secured message is built or read.
 */
using Valdero;

namespace Valdero.Security
{
    public static class ChannelEncryptorFactory
    {
        private static IChannelEncryptorFactory defaultEncryptorFactory;
        public static IChannelEncryptorFactory DefaultChannelEncryptorFactory
        {
            get { return defaultEncryptorFactory; }
            set { defaultEncryptorFactory = value; }
        }
    }
}
