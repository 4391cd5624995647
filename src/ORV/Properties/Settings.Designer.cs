namespace ORV.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    [global::System.Configuration.SettingsProviderAttribute(typeof(global::ORV.Properties.ORSettingsProvider))]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Optimization Result Window")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RegMain {
            get {
                return ((string)(this["RegMain"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SpreadSheet")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RegTableInfo {
            get {
                return ((string)(this["RegTableInfo"]));
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Chart2D")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RegChart2D {
            get {
                return ((string)(this["RegChart2D"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("IsFastLog")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RegKeyFastLog {
            get {
                return ((string)(this["RegKeyFastLog"]));
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("PathFastLog")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string RegKeyPathFastLog {
            get {
                return ((string)(this["RegKeyPathFastLog"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("mcorw.txt")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FastLogFileName {
            get {
                return ((string)(this["FastLogFileName"]));
            }
        }
    }
}
