/*
 * Exposes the application-scoped UPDATE string setting through one shared settings instance.
 */
using System.Configuration;

namespace App.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "8.0.0.0")]
    internal sealed class AppSettings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that concurrent reads and writes of settings are
        /// locked.
        /// </summary>
        private static AppSettings defaultInstance = ((AppSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AppSettings())));
        
        public static AppSettings Instance {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application-scoped, so there is no setter. When the config file gives no value, the
        /// default in this attribute is returned.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8000/update.xml")]
        public string UPDATE {
            get {
                return ((string)(this["UPDATE"]));
            }
        }
    }
}
