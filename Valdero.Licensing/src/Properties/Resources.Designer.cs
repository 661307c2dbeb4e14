namespace Valdero.Licensing.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   The key and IV of the license file are not shipped in Resources.resx, so both read null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valdero.Licensing.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up the localized string LicenseFileProtectionIV (Base64).
        /// </summary>
        internal static string LicenseFileProtectionIV {
            get {
                return ResourceManager.GetString("LicenseFileProtectionIV", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up the localized string LicenseFileProtectionKey (Base64).
        /// </summary>
        internal static string LicenseFileProtectionKey {
            get {
                return ResourceManager.GetString("LicenseFileProtectionKey", resourceCulture);
            }
        }
    }
}
