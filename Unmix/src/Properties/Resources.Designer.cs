namespace RaldaRix.Unmix.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RaldaRix.Unmix.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Verzeichnis wird untersucht....
        /// </summary>
        internal static string rsAnalyseDirectory {
            get {
                return ResourceManager.GetString("rsAnalyseDirectory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sicherung wird entpackt....
        /// </summary>
        internal static string rsExtractBackup {
            get {
                return ResourceManager.GetString("rsExtractBackup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inhalt:.
        /// </summary>
        internal static string rsOuputContent {
            get {
                return ResourceManager.GetString("rsOuputContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Eigenschaften:.
        /// </summary>
        internal static string rsOutputProperties {
            get {
                return ResourceManager.GetString("rsOutputProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Produkte:.
        /// </summary>
        internal static string rsOutputProducts {
            get {
                return ResourceManager.GetString("rsOutputProducts", resourceCulture);
            }
        }
    }
}
