/*
 * Exposes the field traffic controller bot's settings as typed properties over a string
 * dictionary. Every property read goes through GetConfigValue, and nothing is cached. A missing
 * key therefore shows up only when that property is read, as a ConfigKeyNotFound exception.
 * Integer properties are converted with Convert.ToInt32 on each read. The two virtual host
 * properties fall back to "/" when their key is absent.
 */
using System;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.FieldTrafficController
{
    public class FieldTrafficControllerBotConfig
    {
        /// <summary>
        /// Only the reference to the caller's dictionary is kept, so later changes the caller makes
        /// to it show up in property reads.
        /// </summary>
        private Dictionary<string, string> configStore;

        public FieldTrafficControllerBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        public string ExchangeName { get { return GetConfigValue("ExchangeName"); } }
        public string TrafficControlBrokerHostName { get { return GetConfigValue("TrafficControlBrokerHostName"); } }
        /// <summary>
        /// Conversion happens on every read. For example, a stored "15" gives 15, "abc" throws
        /// FormatException, and text outside the int range throws OverflowException.
        /// </summary>
        public int TrafficControlBrokerPort { get { return Convert.ToInt32(GetConfigValue("TrafficControlBrokerPort")); } }
        public string BrokerUsername { get { return GetConfigValue("BrokerUsername"); } }
        public string BrokerPassword { get { return GetConfigValue("BrokerPassword"); } }
        public int TrafficControlMaxConnectionAttempts { get { return Convert.ToInt32(GetConfigValue("TrafficControlMaxConnectionAttempts")); } }
        public int TrafficControlReconnectDelay { get { return Convert.ToInt32(GetConfigValue("TrafficControlReconnectDelay")); } }
        public string TrafficControlExchange { get { return GetConfigValue("TrafficControlExchange"); } }
        public string TrafficControlQueue { get { return GetConfigValue("TrafficControlQueue"); } }
        public string TrafficControlKey { get { return GetConfigValue("TrafficControlKey"); } }
        public string DatabaseFile { get { return GetConfigValue("DatabaseFile"); } }
        /// <summary>
        /// Only ConfigKeyNotFound is caught here. A key that is present is returned as stored,
        /// whatever its value.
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
                    // This default applies only when the key is absent from the store.
                    return "/";
                }
            }
        }

        public int PrimaryBrokerPort { get { return Convert.ToInt32(GetConfigValue("PrimaryBrokerPort")); } }
        /// <summary>
        /// Uses the same absent-key fallback as TrafficControlBrokerVirtualHost.
        /// </summary>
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
                    return "/";
                }
            }
        }
        public string PrimaryBrokerHostName { get { return GetConfigValue("PrimaryBrokerHostName"); } }
        public int PrimaryMaxConnectionAttempts { get { return Convert.ToInt32(GetConfigValue("PrimaryMaxConnectionAttempts")); } }
        public int PrimaryReconnectDelay { get { return Convert.ToInt32(GetConfigValue("PrimaryReconnectDelay")); } }
        public string PowerMonitoringExchange { get { return GetConfigValue("PowerMonitoringExchange"); } }
        public string PowerMonitoringTopic { get { return GetConfigValue("PowerMonitoringTopic"); } }

        //Rabbitmq Api Configs
        public string PrimaryManagementUsername { get { return GetConfigValue("PrimaryManagementUsername"); } }
        public string PrimaryManagementPassword { get { return GetConfigValue("PrimaryManagementPassword"); } }
        public string PrimaryManagementURL { get { return GetConfigValue("PrimaryManagementURL"); } }
        public string TrafficControlManagementUsername { get { return GetConfigValue("TrafficControlManagementUsername"); } }
        public string TrafficControlManagementPassword { get { return GetConfigValue("TrafficControlManagementPassword"); } }
        public string TrafficControlManagementURL { get { return GetConfigValue("TrafficControlManagementURL"); } }


        /// <summary>
        /// Throws ConfigKeyNotFound, which names the key, so callers can report which setting is
        /// missing. A null keyName makes the dictionary throw ArgumentNullException, which is not
        /// caught here.
        /// </summary>
        public string GetConfigValue(string keyName)
        {
            try
            {
                return configStore[keyName];
            }
            catch (KeyNotFoundException)
            {
                // The original KeyNotFoundException is not passed on as an inner exception. Only
                // the key name carries over.
                throw new ConfigKeyNotFound(string.Format("Missing a required config key. [Name: {0}]", keyName));
            }
        }
    }
}
