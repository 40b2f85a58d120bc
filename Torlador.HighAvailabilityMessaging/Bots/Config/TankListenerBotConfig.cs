/*
 * Reads tank listener settings on demand from a string dictionary kept by reference, so each
 * property access looks the key up again and sees later edits to that dictionary. Every property
 * goes through GetConfigValue, which turns a missing key into ConfigKeyNotFound; only
 * RequestedHeartbeat catches that and falls back to a default.
 */
using System;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Config
{
    /// <summary>
    /// Handles all tank listener bot settings
    /// </summary>
    public class TankListenerBotConfig
    {
        private Dictionary<string, string> configStore;

        public TankListenerBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        public ushort RequestedHeartbeat
        {
            get
            {
                try
                {
                    // A missing key yields the default below, but a stored value outside 0 to
                    // 65535 or not a whole number makes ushort.Parse throw OverflowException or
                    // FormatException, which is not caught here.
                    return ushort.Parse(GetConfigValue("RequestedHeartbeat"));
                }
                catch (ConfigKeyNotFound)
                {
                    return SubscriptionAgent.HEARTBEATINTERVAL;
                }
            }
        }

        /// <summary>
        /// Max Connection Attempts before declaring the connection dead
        /// </summary>
        public Int32 PrimaryMaxConnectionAttempts
        {
            get
            {
                return Convert.ToInt32(GetConfigValue("PrimaryMaxConnectionAttempts"));
            }
        }

        /// <summary>
        /// Delay between reconnections
        /// </summary>
        public Int32 PrimaryReconnectDelay
        {
            get
            {
                return Convert.ToInt32(GetConfigValue("PrimaryReconnectDelay"));
            }
        }
     
        /// <summary>
        /// Virtual so a subclass can replace the lookup; all properties above call it, so an
        /// override changes every one of them.
        /// </summary>
        public virtual string GetConfigValue(string keyName)
        {
            try
            {
                return this.configStore[keyName];
            }
            catch (KeyNotFoundException)
            {
                throw new Exceptions.ConfigKeyNotFound(String.Format("Missing a required config key. [Name: {0}]", keyName));
            }
        }
    }
}
