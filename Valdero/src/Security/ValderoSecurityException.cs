namespace Valdero.Security
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Common exception a security implemented should throw as it contains a general
    /// easy to determine and used piece of information, the security key.    
    /// </summary>
    public class ValderoSecurityException : Exception
    {
        public ValderoSecurityException(String message)
            : base(message)
        {
        }
    }
}
