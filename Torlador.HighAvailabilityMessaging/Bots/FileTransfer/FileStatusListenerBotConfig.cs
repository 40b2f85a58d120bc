/*
 * Gives typed access to a string-keyed settings dictionary for the primary broker: host, port,
 * credentials, connection-attempt limit, reconnect delay and virtual host. Each property looks its
 * key up again on every read through GetConfigValue, which reports a missing key as
 * ConfigKeyNotFound. Only PrimaryBrokerVirtualHost has a default.
 */
using System;
using System.Collections.Generic;

using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.FileTransfer
{
    public class FileStatusListenerBotConfig
    {
        private Dictionary<string, string> configStore;

        public FileStatusListenerBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        public string PrimaryBrokerHostName
        {
            get { return GetConfigValue("PrimaryBrokerHostName"); }
        }

        public int PrimaryBrokerPort
        {
            // A present but non-numeric value throws FormatException rather than
            // ConfigKeyNotFound, and the same holds for the other integer properties.
            get { return Convert.ToInt32(GetConfigValue("PrimaryBrokerPort")); }
        }

        public string BrokerUsername
        {
            get { return GetConfigValue("BrokerUsername"); }
        }

        public string BrokerPassword
        {
            get { return GetConfigValue("BrokerPassword"); }
        }

        public int PrimaryMaxConnectionAttempts
        {
            get { return Convert.ToInt32(GetConfigValue("PrimaryMaxConnectionAttempts")); }
        }

        public int PrimaryReconnectDelay
        {
            get { return Convert.ToInt32(GetConfigValue("PrimaryReconnectDelay")); }
        }

        public string PrimaryBrokerVirtualHost
        {
            get
            {
                try
                {
                    return GetConfigValue("PrimaryBrokerVirtualHost");
                }
                catch (ConfigKeyNotFound)
                {
                    // With the key missing, the root virtual host "/" is returned.
                    return "/";
                }
            }
        }

        /// <summary>
        /// Declared virtual, so a subclass can change how every property looks its key up.
        /// PrimaryBrokerVirtualHost falls back to "/" only when the override throws
        /// ConfigKeyNotFound.
        /// </summary>
        public virtual string GetConfigValue(string keyName)
        {
            try
            {
                return configStore[keyName];
            }
            catch (KeyNotFoundException)
            {
                throw new ConfigKeyNotFound(string.Format("Missing a required DFTConfig key. [Name: {0}]", keyName));
            }
        }
    }
}
