/*
 * Converts a shared settings dictionary into typed file listener settings, reading and converting
 * the value on every property access. GetConfigValue maps a missing key to ConfigKeyNotFound.
 * RequestedHeartbeat, MessageCheckInterval and TempFileDirectory catch that exception and supply a
 * default, while the connection attempt and delay settings stay required. Because GetConfigValue
 * is virtual, an override changes the source for every property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Exceptions;


namespace Torlador.HighAvailabilityMessaging.Bots.FileTransfer
{
    public class FileListenerBotConfig
    {
        Dictionary<string, string> configStore;


        public FileListenerBotConfig(Dictionary<string, string> configStore)
        {
            this.configStore = configStore;
        }

        /// <summary>
        /// Optional config value (will default to 60 seconds if not specified)
        /// </summary>
        public ushort RequestedHeartbeat
        {
            get
            {
                try
                {
                    // A value that is not a whole number from 0 to 65535, such as "-1", throws
                    // from ushort.Parse and is not replaced by the default.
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

        /// <summary>
        /// Optional config value (if not specified then 0 is used)
        /// </summary>
        public int MessageCheckInterval
        {
            get
            {
                try
                {
                    // Convert.ToInt32 returns 0 for a null stored value, which gives the same
                    // result as a missing key.
                    return Convert.ToInt32(GetConfigValue("MessageCheckInterval"));
                }
                catch (ConfigKeyNotFound)
                {
                    return 0;
                }
            }
        }

        public string TempFileDirectory
        {
            get
            {
                try
                {
                    string path = GetConfigValue("TempFileDirectory");

                    // The directory is checked on every read, so if it is removed after startup
                    // the next read throws.
                    if (Directory.Exists(path))
                        return path;
                    else
                        throw new DirectoryNotFoundException("The configured temp directory cannot be found. (" + path + " cannot be found)");
                }
                catch (ConfigKeyNotFound)
                {
                    // The system temp path is used only when the key is absent, not when the
                    // configured path is missing.
                    return Path.GetTempPath();
                }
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
