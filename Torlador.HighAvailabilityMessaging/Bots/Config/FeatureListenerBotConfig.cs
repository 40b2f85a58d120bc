/*
 * Gives typed access to a string-keyed settings dictionary for the heartbeat, the traffic-control
 * broker connection and the temporary file directory. Every property looks its key up again on
 * each read and parses it then, so nothing is cached and a bad value fails only when its property
 * is read. Lookups go through GetConfigValue, which turns a missing key into ConfigKeyNotFound.
 * RequestedHeartbeat and TrafficControlBrokerVirtualHost catch that exception and return a default
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Exceptions;
using log4net;
using System.IO;

namespace Torlador.HighAvailabilityMessaging.Bots.Config
{
    public class FeatureListenerBotConfig
    {
        private Dictionary<string, string> configStore;

        public FeatureListenerBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        public ushort RequestedHeartbeat
        {
            get 
            {
                try
                {
                    // Only a missing key falls back to the default. A present but bad value still
                    // throws: "abc" gives a FormatException and "70000" gives an
                    // OverflowException, because a ushort holds at most 65535.
                    return ushort.Parse(GetConfigValue("RequestedHeartbeat"));
                }
                catch(ConfigKeyNotFound)
                {
                    return SubscriptionAgent.HEARTBEATINTERVAL;
                }
            }
        }

        public string TrafficControlBrokerHostName
        {
            get { return GetConfigValue("TrafficControlBrokerHostName"); }
        }

        public int TrafficControlBrokerPort
        {
            // A non-numeric value throws FormatException here rather than ConfigKeyNotFound. The
            // same holds for the other Convert.ToInt32 properties.
            get { return Convert.ToInt32(GetConfigValue("TrafficControlBrokerPort")); }
        }

        public string TrafficControlBrokerVirtualHost
        {
            get 
            {
                try
                {
                    return GetConfigValue("TrafficControlBrokerVirtualHost");
                }
                catch (ConfigKeyNotFound)
                {
                    // With no key present, the root virtual host "/" is used.
                    return "/";
                }
            }
        }

        public int TrafficControlMaxConnectionAttempts
        {
            get { return Convert.ToInt32(GetConfigValue("TrafficControlMaxConnectionAttempts")); }
        }

        public int TrafficControlReconnectDelay
        {
            get { return Convert.ToInt32(GetConfigValue("TrafficControlReconnectDelay")); }
        }

        public string TempFileDirectory
        {
            get
            {
                // The key is tested up front instead of catching ConfigKeyNotFound. Any value that
                // is present, even an empty one, is returned unchanged.
                if (configStore.ContainsKey("TempFileDirectory"))
                {
                    return GetConfigValue("TempFileDirectory");
                }
                else
                {
                    return Path.GetTempPath();
                }
            }
        }

        /// <summary>
        /// Every lookup in this class ends here. A KeyNotFoundException is rethrown as
        /// ConfigKeyNotFound with the key's name in the message, so callers only need to catch one
        /// exception type.
        /// </summary>
        public string GetConfigValue(string keyName)
        {
            try
            {
                return configStore[keyName];
            }
            catch (KeyNotFoundException)
            {
                throw new ConfigKeyNotFound(string.Format("Missing a required config key. [Name: {0}]", keyName));
            }
        }
    }
}
