/*
 * Raised when a channel encryptor cannot be created, such as when no key was given.
 */
using Valdero;
using System;

namespace Valdero.Security
{
    public class ChannelEncryptorException : Exception
    {
        public ChannelEncryptorException(string message) : base(message)
        {}
    }
}
