using System;

using Valdero.Security;

namespace Valdero.Security
{
    /// <summary>
    /// Marking interface that represents a credential.
    /// A credential is composed of a set of infos of which one is 
    /// a unique key, say username.
    /// </summary>
    public interface ICredential
    {
        /// <summary>
        /// Gets or sets the unique key of a particular crednetial.
        /// </summary>
        object Id { get; set; }

        /// <summary>
        /// An object is equal to the instance of another if and only if
        /// they have the same username and passwords.
        /// </summary>
        /// <param name="credential"></param>
        /// <returns></returns>
        bool AreEqual(ICredential credential);

        /// <summary>
        /// Convert to bytes.
        /// </summary>
        /// <returns></returns>
        byte[] ToByte();

        /// <summary>
        /// Build up the credential from bytes.
        /// </summary>
        /// <param name="byteData"></param>
        /// <returns></returns>
        ICredential FromByte(byte[] byteData);
    }
}
