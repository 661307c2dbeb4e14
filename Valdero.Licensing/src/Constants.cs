using System;

namespace Valdero.Licensing
{
	/// <summary>
	/// General Constants for the Licensing infrastructure
	/// </summary>
    public static class Constants
    {
        /// <summary>
        /// Looked up in the directory of the executing assembly.
        /// </summary>
        public const String LicenseFileName = "Valdero.License";
    }
}
