/*
 * Reads one appSettings value from a named config file in the application's base directory,
 * reopening the file on every call.
 */
using System;
using System.Configuration;
namespace ConfigExtender
{
    public class ConfigExtender
    {
        /// <summary>
        /// Shared by all calls; each call overwrites its file name before opening the mapped
        /// configuration.
        /// </summary>
        static ExeConfigurationFileMap configMap = new ExeConfigurationFileMap();
        public static string AppSettings(string configFileName, string setting)
        {
            configMap.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + configFileName;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
            return config.AppSettings.Settings[setting ?? ""].Value;
        }
    }
}
