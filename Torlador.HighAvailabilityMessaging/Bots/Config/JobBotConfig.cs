/*
 * Wraps a string-keyed settings dictionary and converts its entries into typed job bot settings on
 * every read, with nothing cached, so later edits to the caller's dictionary show up on the next
 * read. Every property goes through the virtual GetConfigValue, which turns a missing key into
 * ConfigKeyNotFound. Only RequestedHeartbeat catches that exception and falls back to
 * SubscriptionAgent.HEARTBEATINTERVAL.
 */
using System;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Config
{
    public class JobBotConfig
    {
        Dictionary<string, string> configStore;

        public JobBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        public ushort RequestedHeartbeat
        {
            get
            {
                try
                {
                    // A value that is present but not a whole number from 0 to 65535, such as
                    // "70000", throws from ushort.Parse and is not replaced by the default.
                    return ushort.Parse(GetConfigValue("RequestedHeartbeat"));
                }
                catch (ConfigKeyNotFound)
                {
                    return SubscriptionAgent.HEARTBEATINTERVAL;
                }
            }
        }

        public int PrimaryMaxConnectionAttempts
        {
            get
            {
                // Required: a missing key throws ConfigKeyNotFound to the caller, while a null
                // stored value converts to 0.
                return Convert.ToInt32(GetConfigValue("PrimaryMaxConnectionAttempts"));
            }
        }

        public int PrimaryReconnectDelay
        {
            get
            {
                return Convert.ToInt32(GetConfigValue("PrimaryReconnectDelay"));
            }
        }

        public virtual string GetConfigValue(string keyName)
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
