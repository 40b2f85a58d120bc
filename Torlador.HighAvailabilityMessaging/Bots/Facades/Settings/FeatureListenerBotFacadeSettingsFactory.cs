/*
 * Builds the settings that the feature listener bot facade needs from the loaded configuration.
 * Each factory method loads the config store, wraps it in a FeatureListenerBotConfig and a
 * FeatureListenerBotFacadeConfig, and takes the broker username and password from the facade
 * config. It then fills in only the received-frame handlers for its kind of caller: the two DFT
 * handlers for the file manager, or the web page handler for the API. The settings class only
 * holds these values, so any handler a factory method does not set stays null. The
 * max-connection-attempts handler is passed through the constructor in both methods.
 */
using System.Timers;
using log4net;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Bots.Facades;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Configs;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Settings;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades.Settings
{
    public static class FeatureListenerBotFacadeSettingsFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("FeatureListenerBotFacadeSettingsFactory");

        /// <summary>
        /// Each call runs ConfigParser.LoadConfig again instead of reusing a store from an earlier
        /// call.
        /// </summary>
        public static FeatureListenerBotFacadeSettings CreateForFileManager(
            FeatureListenerBot.OnDFTFrameFeatureReceivedDelegate dftFrameFeatureReceivedHandler,
            FeatureListenerBot.OnDFTStatusFrameFeatureReceivedDelegate dftStatusFrameFeatureReceivedHandler,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler
            )
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureListenerBotFacadeSettingsFactory.CreateForFileManager", new object[] { dftFrameFeatureReceivedHandler, dftStatusFrameFeatureReceivedHandler, maxConnectionAttemptsReachedHandler });

            var configStore = ConfigParser.LoadConfig();
            var featureListenerBotConfig = new FeatureListenerBotConfig(configStore);
            var featureListenerBotFacadeConfig = new FeatureListenerBotFacadeConfig(configStore);
        
            // The broker credentials are read from the facade config, not from
            // featureListenerBotConfig, although both wrap the same store.
            var result = new FeatureListenerBotFacadeSettings(
                featureListenerBotConfig,
                featureListenerBotFacadeConfig.BrokerUsername,
                featureListenerBotFacadeConfig.BrokerPassword,
                maxConnectionAttemptsReachedHandler
                );

            // The handlers are assigned after construction because the constructor takes only the
            // required values. OnWebPageFrameFeatureReceivedHandler is not set here, so it stays
            // null.
            result.OnDFTFrameFeatureReceivedHandler = dftFrameFeatureReceivedHandler;
            result.OnDFTStatusFrameFeatureReceivedHandler = dftStatusFrameFeatureReceivedHandler;

            return result;
        }

        /// <summary>
        /// This method sets only the web page handler, so both DFT handlers stay null in the
        /// result.
        /// </summary>
        public static FeatureListenerBotFacadeSettings CreateForAPI(
            FeatureListenerBot.OnWebPageFrameFeatureReceivedDelegate webPageFrameFeatureReceivedHandler,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler
            )
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureListenerBotFacadeSettingsFactory.CreateForAPI", new object[] { webPageFrameFeatureReceivedHandler, maxConnectionAttemptsReachedHandler });

            var configStore = ConfigParser.LoadConfig();
            var featureListenerBotConfig = new FeatureListenerBotConfig(configStore);
            var featureListenerBotFacadeConfig = new FeatureListenerBotFacadeConfig(configStore);

            var result = new FeatureListenerBotFacadeSettings(
                featureListenerBotConfig,
                featureListenerBotFacadeConfig.BrokerUsername,
                featureListenerBotFacadeConfig.BrokerPassword,
                maxConnectionAttemptsReachedHandler
                );

            result.OnWebPageFrameFeatureReceivedHandler = webPageFrameFeatureReceivedHandler;

            return result;
        }
    }
}

namespace Torlador.HighAvailabilityMessaging.Bots.Facades.Settings
{
    public class FeatureListenerBotFacadeSettings
    {
        private static readonly ILog LOG = LogManager.GetLogger("FeatureListenerBotFacadeSettings");

        /// <summary>
        /// The log call replaces the password with a mask, so the value is not written to the log.
        /// </summary>
        public FeatureListenerBotFacadeSettings(FeatureListenerBotConfig botConfig,
            string brokerUsername,
            string brokerPassword,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler
            )
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureListenerBotFacadeSettings.ctor", new object[] { botConfig, brokerUsername, "****", maxConnectionAttemptsReachedHandler });

            FeatureListenerBotConfig = botConfig;
            BrokerUsername = brokerUsername;
            BrokerPassword = brokerPassword;
            OnMaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
        }

        #region Non-NULLABLE Parameters

        public FeatureListenerBotConfig FeatureListenerBotConfig { get; set; }
        public string BrokerUsername { get; set; }
        public string BrokerPassword { get; set; }

        #endregion

        #region NULLABLE Parameters

        /// <summary>
        /// Which of these delegates is filled depends on the factory method that built the
        /// settings.
        /// </summary>
        public FeatureListenerBot.OnDFTFrameFeatureReceivedDelegate OnDFTFrameFeatureReceivedHandler { get; set; }
        public FeatureListenerBot.OnDFTStatusFrameFeatureReceivedDelegate OnDFTStatusFrameFeatureReceivedHandler { get; set; }
        public FeatureListenerBot.OnWebPageFrameFeatureReceivedDelegate OnWebPageFrameFeatureReceivedHandler { get; set; }
        public AutoConnection.MaxConnectionAttemptsReachedDelegate OnMaxConnectionAttemptsReachedHandler { get; set; }

        #endregion
    }
}
