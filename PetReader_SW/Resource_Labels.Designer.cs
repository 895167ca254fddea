namespace PetReader_SW {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resource_Labels {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource_Labels() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PetReader_SW.Resource_Labels", typeof(Resource_Labels).Assembly);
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
        
        internal static string ConfigRS420_m_buttSaveConfig {
            get {
                return ResourceManager.GetString("ConfigRS420_m_buttSaveConfig", resourceCulture);
            }
        }
        
        internal static string ConfigRS420_m_general {
            get {
                return ResourceManager.GetString("ConfigRS420_m_general", resourceCulture);
            }
        }
        
        internal static string ConfigRS420_m_update {
            get {
                return ResourceManager.GetString("ConfigRS420_m_update", resourceCulture);
            }
        }
        
        internal static string ConnectionBusy {
            get {
                return ResourceManager.GetString("ConnectionBusy", resourceCulture);
            }
        }
        
        internal static string ConnectionNoReader {
            get {
                return ResourceManager.GetString("ConnectionNoReader", resourceCulture);
            }
        }
        
        internal static string MessageBoxBlueTooth_NoPair {
            get {
                return ResourceManager.GetString("MessageBoxBlueTooth_NoPair", resourceCulture);
            }
        }
        
        internal static string MessageBoxBlueTooth_PIN {
            get {
                return ResourceManager.GetString("MessageBoxBlueTooth_PIN", resourceCulture);
            }
        }
        
        internal static string MessageBoxBlueTooth_noport {
            get {
                return ResourceManager.GetString("MessageBoxBlueTooth_noport", resourceCulture);
            }
        }
        
        internal static string MessageBoxBlueTooth_title {
            get {
                return ResourceManager.GetString("MessageBoxBlueTooth_title", resourceCulture);
            }
        }
        
        internal static string MessageBoxConfigUpdated_text {
            get {
                return ResourceManager.GetString("MessageBoxConfigUpdated_text", resourceCulture);
            }
        }
        
        internal static string MessageBoxConfigUpdated_title {
            get {
                return ResourceManager.GetString("MessageBoxConfigUpdated_title", resourceCulture);
            }
        }
        
        internal static string MessageBoxFirmwareUpdateFinished_textFail {
            get {
                return ResourceManager.GetString("MessageBoxFirmwareUpdateFinished_textFail", resourceCulture);
            }
        }
        
        internal static string MessageBoxFirmwareUpdateFinished_textPass {
            get {
                return ResourceManager.GetString("MessageBoxFirmwareUpdateFinished_textPass", resourceCulture);
            }
        }
        
        internal static string MessageBoxFirmwareUpdateFinished_title {
            get {
                return ResourceManager.GetString("MessageBoxFirmwareUpdateFinished_title", resourceCulture);
            }
        }
        
        internal static string MessageBoxLoadDefaults_text {
            get {
                return ResourceManager.GetString("MessageBoxLoadDefaults_text", resourceCulture);
            }
        }
        
        internal static string MessageBoxLoadDefaults_title {
            get {
                return ResourceManager.GetString("MessageBoxLoadDefaults_title", resourceCulture);
            }
        }
        
        internal static string MessageBoxVersionFailure_text {
            get {
                return ResourceManager.GetString("MessageBoxVersionFailure_text", resourceCulture);
            }
        }
        
        internal static string MessageBoxVersionFailure_title {
            get {
                return ResourceManager.GetString("MessageBoxVersionFailure_title", resourceCulture);
            }
        }
        
        internal static string RetrievingConfiguration {
            get {
                return ResourceManager.GetString("RetrievingConfiguration", resourceCulture);
            }
        }
        
        internal static string SettingClock {
            get {
                return ResourceManager.GetString("SettingClock", resourceCulture);
            }
        }
        
        internal static string SettingClockFailed {
            get {
                return ResourceManager.GetString("SettingClockFailed", resourceCulture);
            }
        }
        
        internal static string SettingLanguage {
            get {
                return ResourceManager.GetString("SettingLanguage", resourceCulture);
            }
        }
    }
}
