/*
 * Gives typed access to the application-scoped settings: the agent's polling interval in
 * milliseconds and the API address. Each setting falls back to its DefaultSettingValue when
 * configuration does not supply it.
 */
namespace ObdaDor.Agent.BL.Properties {
    
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single instance so that Default can be read from several threads.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int AgentPollingInterval_ms {
            get {
                return ((int)(this["AgentPollingInterval_ms"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:19036/WebSiteService.svc")]
        public string ApiAddress {
            get {
                return ((string)(this["ApiAddress"]));
            }
        }
    }
}
