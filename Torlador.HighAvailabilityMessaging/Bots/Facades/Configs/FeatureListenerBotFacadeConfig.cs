/*
 * Reads broker credentials for a feature listener from a caller-supplied string dictionary, each
 * property being a fixed-key lookup through GetConfigValue. A missing key surfaces as
 * ConfigKeyNotFound naming the key instead of the dictionary's KeyNotFoundException.
 */
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades.Configs
{
    public class FeatureListenerBotFacadeConfig
    {
        Dictionary<string, string> configStore;

        public FeatureListenerBotFacadeConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        #region Config Parameters
        public string BrokerUsername
        {
            get
            {
                return GetConfigValue("BrokerUsername");
            }
        }

        public string BrokerPassword
        {
            get
            {
                return GetConfigValue("BrokerPassword");
            }
        }

        #endregion


        /// <summary>
        /// Only KeyNotFoundException is translated here; a null keyName still throws the
        /// dictionary's ArgumentNullException.
        /// </summary>
        public string GetConfigValue(string keyName)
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
