namespace IxvaTra.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.3.0.0")]
    internal sealed partial class FileDirectorySettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static FileDirectorySettings defaultInstance = ((FileDirectorySettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new FileDirectorySettings())));
        
        public static FileDirectorySettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastFileDir {
            get {
                return ((string)(this["LastFileDir"]));
            }
            set {
                this["LastFileDir"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastCurrentDir {
            get {
                return ((string)(this["LastCurrentDir"]));
            }
            set {
                this["LastCurrentDir"] = value;
            }
        }
    }
}
