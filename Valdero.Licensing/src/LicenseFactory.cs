using Valdero.PAL;

namespace Valdero.Licensing
{
    /// <summary>
    /// License Factory
    /// </summary>
    internal abstract class LicenseFactory
    {
        /// <summary>
        /// Gets the license.
        /// </summary>
        /// <returns></returns>
        public abstract ILicenseSpecification GetLicense();

        /// <summary>
        /// Creates the license factory.
        /// </summary>
        /// <returns></returns>
        public static LicenseFactory CreateLicenseFactory()
        {
            // Always the file-based factory, whose GetLicense never returns null.
            return new DefaultLicenseFactory();
        }
    }
}
