/*
 * Copies every appSettings entry from the application configuration into a new dictionary keyed by
 * setting name.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Torlador.HighAvailabilityMessaging.Utilities
{
    public static class ConfigParser
    {
        public static Dictionary<string, string> LoadConfig()
        {
            Dictionary<string, string> config = new Dictionary<string, string>();
            foreach (string key in ConfigurationManager.AppSettings.Keys)
            {
                // A key seen again overwrites the earlier value instead of making Add throw, so
                // the last value wins.
                if (!config.ContainsKey(key))
                    config.Add(key, ConfigurationManager.AppSettings[key]);
                else
                    config[key] = ConfigurationManager.AppSettings[key];
            }

            return config;
        }
    }
}
