using System;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Config
{
	public class PolygonBotConfig 
	{
		private Dictionary<string, string> configStore;

		public PolygonBotConfig(Dictionary<string, string> configStore) 
		{
			this.configStore = configStore;
		}

		/// <summary>
		/// The amount of time to attempt to connect to the primary broker.
		/// </summary>
		public int PrimaryMaxConnectionAttempts
		{
			get
			{
				return Convert.ToInt32(GetConfigValue("PrimaryMaxConnectionAttempts"));
			}
		}

		/// <summary>
		/// The delay between each attempt.
		/// </summary>
		public int PrimaryReconnectDelay
		{
			get
			{
				return Convert.ToInt32(GetConfigValue("PrimaryReconnectDelay"));
			}
		}
		
		/// <summary>
		/// This is an internal method for accessing the config store.
		/// To keep the bots data agnostic we're abstracting the config storage method.
		/// </summary>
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
