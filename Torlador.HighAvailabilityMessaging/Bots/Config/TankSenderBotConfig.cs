using System;
using System.Collections.Generic;

using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Config
{
    /// <summary>
    /// The TankSenderBot's config.
    /// </summary>
    public class TankSenderBotConfig
    {
        // The housed config.
        private Dictionary<string, string> configStore;

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="configStore">The config key/value store.</param>
        public TankSenderBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        /// <summary>
        /// Primary number of max connections attempts.
        /// </summary>
        public int PrimaryMaxConnectionAttempts
        {
            get { return Convert.ToInt32(GetConfigValue("PrimaryMaxConnectionAttempts")); }
        }

        /// <summary>
        /// Primary reconnect delay amount.
        /// </summary>
        public int PrimaryReconnectDelay
        {
            get { return Convert.ToInt32(GetConfigValue("PrimaryReconnectDelay")); }
        }

        /// <summary>
        /// Gets a config value.
        /// </summary>
        /// <param name="keyName">The key name to get the value for.</param>
        /// <returns>The config value.</returns>
        public virtual string GetConfigValue(string keyName)
        {
            try
            {
                return configStore[keyName];
            }
            catch (KeyNotFoundException)
            {
                throw new ConfigKeyNotFound(String.Format("Missing a required config key. [Name: {0}]", keyName));
            }
        }
    }
}
