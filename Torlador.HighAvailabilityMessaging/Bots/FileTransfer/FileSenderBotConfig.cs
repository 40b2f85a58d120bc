using System;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Exceptions;
using System.IO;

namespace Torlador.HighAvailabilityMessaging.Bots.FileTransfer
{
	public class FileSenderBotConfig
	{
		private Dictionary<string, string> configStore;

		public FileSenderBotConfig(Dictionary<string, string> configStore)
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
		/// Size for message parts during file transfer.
		/// </summary>
		public int FilePartSize
		{
			get
			{
				return Convert.ToInt32(GetConfigValue("FilePartSize"));
			}
		}

		/// <summary>
		/// The directory where the system is going to write temporary files during a transfer.
		/// </summary>
		public string TempFileDirectory
		{
			get
			{
				try
				{
					string directory = GetConfigValue("TempFileDirectory");
					if (Directory.Exists(directory))
					{
						return directory;
					}

					throw new DirectoryNotFoundException("The configured temp directory cannot be found. (" + directory + " cannot be found)");
				}
				catch (ConfigKeyNotFound)
				{
					return Path.GetTempPath();
				}
			}
		}

		/// <summary>
		/// Comma seperated list of endpoints for receiving file transfers.
		/// </summary>
		public List<string> Destinations
		{
			get
			{
				try
				{
					string destinations = GetConfigValue("Destinations");
					List<string> destinationList = new List<string>(destinations.Split(new char[] { ',' }));
					return destinationList;
				}
				catch (ConfigKeyNotFound)
				{
					return null;
				}
			}
		}
		
		#region Helper Methods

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

		#endregion
	}
}
