using System;
using System.Collections.Generic;
using System.Linq;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Config
{
    /// <summary>
    /// This class is used to supply settings to a bot from an external source (ex: app.config). GetConfigValue is
    /// the base method that is used if the other, more specific properties can't meet your needs.
    /// </summary>
    public class WebPageBotConfig
    {
        Dictionary<string, string> configStore;

        /// <summary>
        /// Takes a dictionary that's supposed to provide config settings to the bot. Required
        /// config keys/values are specific to each individual bot which inherits from this class.
        /// </summary>
        /// <param name="configStore">Config settings in the form of a dictionary. Required keys/values specific
        /// to each bot which inherit from this class</param>
        public WebPageBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        public UInt16 RequestedHeartbeat
        {
            get
            {
                try
                {
                    return UInt16.Parse(GetConfigValue("RequestedHeartbeat"));
                }

                catch (ConfigKeyNotFound e)
                {
                    return SubscriptionAgent.HEARTBEATINTERVAL;
                }
            }
        }

        /// <summary>
        /// Primary/Backup Maximum Broker Connection Attempts
        /// </summary>
        public int PrimaryMaxConnectionAttempts
        {
            get
            {
                return Convert.ToInt32(GetConfigValue("PrimaryMaxConnectionAttempts"));
            }
        }

        /// <summary>
        /// Primary/Backup Seconds Between Connection Attempts
        /// </summary>
        public int PrimaryReconnectDelay
        {
            get
            {
                return Convert.ToInt32(GetConfigValue("PrimaryReconnectDelay"));
            }
        }

        /// <summary>
        /// Gets a value with the supplied key name.
        /// </summary>
        /// <param name="keyName">The name of the setting to fetch from the store</param>
        /// <returns>The value of the particular setting that's sought</returns>
        /// <exception cref="ConfigKeyNotFound">If a key that's sought can't be found an exception will be thrown</exception>
        public virtual string GetConfigValue(string keyName)
        {
            try
            {
                return configStore[keyName];
            }
            catch (KeyNotFoundException)
            {
                //Wrap Generic Exception In Our Domiain Specific Exception
                throw new ConfigKeyNotFound(string.Format("Missing a required config key. [Name: {0}]", keyName));
            }
        }
    }
}
