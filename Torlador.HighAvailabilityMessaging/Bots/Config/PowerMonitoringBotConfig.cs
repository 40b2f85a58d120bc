using System;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Bots.Config
{
   public class PowerMonitoringBotConfig
   {
      private Dictionary<string, string> configStore;

      public PowerMonitoringBotConfig(Dictionary<string, string> configStore)
      {
         this.configStore = configStore;
      }

      public ushort RequestedHeartbeat
      {
         get
         {
            /*
             * there's a chance that this value may not exist within
             * the config file. in this case we should revert to the default.
             * 
             */
             
            try 
            {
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
      /// Returns a configuration value based on a key name.
      /// </summary>
      /// <param name="keyName">The name of the key to fetch a value for.</param>
      /// <returns>Returns a string containing the value of the requested key.</returns>
      /// <exception cref="ConfigKeyNotFound">Thrown when the key is not found.</exception>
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
