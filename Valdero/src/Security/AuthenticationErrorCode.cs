namespace Valdero.Security
{
    /// <summary>
    /// enumerated list of AuthenticationErrorCode
    /// </summary>
	public enum AuthenticationErrorCode
	{
        /// <summary>
        /// USER_NOT_FOUND - User not found in the system
        /// </summary>
		USER_NOT_FOUND = 0,
        
        /// <summary>
        /// INVALID_PASSWORD - Invalid password
        /// </summary>
		INVALID_PASSWORD = 1,
        
        /// <summary>
        /// UNKNOWN - Unknown error code 
        /// </summary>
		UNKNOWN = 2
	}
}
