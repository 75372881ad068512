/*
 * Reads and writes appSettings in the configuration file that belongs to this assembly's location.
 * Every call opens the file anew, so reads see earlier saves and nothing is kept between calls.
 */
using System.Configuration;

namespace CaltaLor.Utils
{
    /// <summary>
    /// 读写程序自身配置文件（CaltaLor.exe.config）的appSettings
    /// </summary>
    public static class ConfigUtil
    {
        private static Configuration Open()
        {
            return ConfigurationManager.OpenExeConfiguration(typeof(ConfigUtil).Assembly.Location);
        }

        /// <summary>
        /// 读取配置，不存在时返回null
        /// </summary>
        public static string GetAppConfig(string key)
        {
            KeyValueConfigurationElement element = Open().AppSettings.Settings[key];
            return element == null ? null : element.Value;
        }

        /// <summary>
        /// Adds the key if it is missing, otherwise overwrites its value, then saves only the
        /// modified parts back to the file.
        /// </summary>
        public static void SetAppConfig(string key, string value)
        {
            Configuration config = Open();
            if (config.AppSettings.Settings[key] == null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Removes the key and saves the file.
        /// </summary>
        public static void RemoveAppConfig(string key)
        {
            Configuration config = Open();
            config.AppSettings.Settings.Remove(key);
            config.Save(ConfigurationSaveMode.Modified);
        }
    }
}
