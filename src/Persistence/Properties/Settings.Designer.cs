namespace ZenvaDor.Persistence.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("ZenvaDor.Persistence")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ProviderAssembly {
            get {
                return ((string)(this["ProviderAssembly"]));
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("ZenvaDor.DataAccessTasks.SqlServer.SqlTaskPerformer")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ProviderClass {
            get {
                return ((string)(this["ProviderClass"]));
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Current Language=us_english;Initial Catalog=BASEPRUEBA;Data Source=dbserver.example;Integrated" +
            " Security=True;")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ConnectionString {
            get {
                return ((string)(this["ConnectionString"]));
            }
        }
    }
}
