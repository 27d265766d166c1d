using System.Configuration;

namespace RALRIZA.BrimeNex.Priority.Common
{
    /// <summary>
    /// The program's App.config: appSettings and connectionStrings.
    /// </summary>
    public class AppConfiguration
    {
        public string GetAppConfig(string key)
        {
            return GetAppConfig(key, string.Empty);
        }

        public string GetAppConfig(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        public string GetConnectConfig(string name)
        {
            var setting = ConfigurationManager.ConnectionStrings[name];
            return (null == setting) ? string.Empty : setting.ConnectionString;
        }

        /// <summary>
        /// Re-reads the file, so that an edited config takes effect while running.
        /// </summary>
        public void RefreshConfig()
        {
            ConfigurationManager.RefreshSection("appSettings");
            ConfigurationManager.RefreshSection("connectionStrings");
        }
    }
}
