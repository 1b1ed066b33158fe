/*
 * Holds the SQL connection string and a wrapper that reads a key from a named extended config
 * file.
 */
using ConfigExtender;
using System;
using System.Configuration;


namespace RabbitMQStoreProducer_App.Helpers
{
    public class ConfigHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ConfigHelper));
        /// <summary>
        /// Set once when the type is first used; a missing StoreDBConnection entry makes the lookup
        /// null and this initialization throw.
        /// </summary>
        public static string connectionString = ConfigurationManager.ConnectionStrings["StoreDBConnection"].ConnectionString;

        public static string GetExtendedConfigSetting(string ConfigName, string key)
        {
            try
            {
                return ConfigExtender.ConfigExtender.AppSettings(ConfigName, key);
            }
            catch (Exception ex)
            {
                log.Error("Failed to obtain config: ", ex);
            }

            // Reached only after a logged failure, so callers get null instead of an exception.
            return null;
        }
    }
}
