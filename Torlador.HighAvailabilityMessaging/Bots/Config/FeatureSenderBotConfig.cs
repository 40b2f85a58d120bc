using System;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Config
{
    /// <summary>
    /// Handles all sender bot settings
    /// </summary>
    public class FeatureSenderBotConfig
    {
        private Dictionary<string, string> configStore;

        public FeatureSenderBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        /// <summary>
        /// Host name of the broker
        /// </summary>
        public string TrafficControlBrokerHostName
        {
            get
            {
                return GetConfigValue("TrafficControlBrokerHostName");
            }
        }

        /// <summary>
        /// Port used to communicate to the broker
        /// </summary>
        public Int32 TrafficControlBrokerPort
        {
            get
            {
                return Convert.ToInt32(GetConfigValue("TrafficControlBrokerPort"));
            }
        }

        /// <summary>
        /// The plugins rabbit mq username
        /// </summary>
        public string BrokerUsername
        {
            get
            {
                return GetConfigValue("BrokerUsername");
            }
        }

        /// <summary>
        /// The plugins rabbit mq password
        /// </summary>
        public string BrokerPassword
        {
            get
            {
                return GetConfigValue("BrokerPassword");
            }
        }

        /// <summary>
        /// Host to communicate to in the broker
        /// </summary>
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
                    return "/";
                }
            }
        }

        /// <summary>
        /// Traffic control's exchange name
        /// </summary>
        public string TrafficControlExchange
        {
            get
            {
                return GetConfigValue("TrafficControlExchange");
            }
        }

        /// <summary>
        /// Routing key for traffic control exchange
        /// </summary>
        public string TrafficControlKey
        {
            get
            {
                return GetConfigValue("TrafficControlKey");
            }
        }

        /// <summary>
        /// Max Connection Attempts before declaring the connection dead
        /// </summary>
        public Int32 TrafficControlMaxConnectionAttempts
        {
            get
            {
                return Convert.ToInt32(GetConfigValue("TrafficControlMaxConnectionAttempts"));
            }
        }

        /// <summary>
        /// Delay between reconnections in traffic control connection
        /// </summary>
        public Int32 TrafficControlReconnectDelay
        {
            get
            {
                return Convert.ToInt32(GetConfigValue("TrafficControlReconnectDelay"));
            }
        }
        /// <summary>
        /// Gets the key value.
        /// </summary>
        /// <exception cref="Torlador.HighAvailabilityMessaging.Exceptions.ConfigKeyNotFound">Missing a required config key.</exception>
        /// <param name="keyName">Name of the key.</param>
        /// <returns>Value of the requested key</returns>
        public string GetConfigValue(string keyName)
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
