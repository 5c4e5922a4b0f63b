namespace SoMove.FirmwareUpdateApplication.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "18.6.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Data\\Help\\{0}\\SoMove_FDT.chm")]
        public string ApplicationHelpPath {
            get {
                return ((string)(this["ApplicationHelpPath"]));
            }
            set {
                this["ApplicationHelpPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ATV320,ATH2")]
        public string CheckUpdateStatusAndVelocityUnsupportedModels {
            get {
                return ((string)(this["CheckUpdateStatusAndVelocityUnsupportedModels"]));
            }
            set {
                this["CheckUpdateStatusAndVelocityUnsupportedModels"] = value;
            }
        }
    }
}
