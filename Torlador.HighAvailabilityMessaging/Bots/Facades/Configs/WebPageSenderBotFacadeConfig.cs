/*
 * Reads the broker credentials from a shared settings dictionary on each access and raises
 * ConfigKeyNotFound instead of KeyNotFoundException when a key is absent. Both properties are
 * required and have no default.
 */
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades.Configs
{
    public class WebPageSenderBotFacadeConfig
    {
        Dictionary<string, string> configStore;

        public WebPageSenderBotFacadeConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

		public string BrokerUsername
		{
			get { return GetConfigValue("BrokerUsername"); }
		}

		public string BrokerPassword
		{
			get { return GetConfigValue("BrokerPassword"); }
		}

		/// <summary>
		/// A null keyName is not caught here, so the dictionary's own ArgumentNullException reaches
		/// the caller.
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
