using Torlador.HighAvailabilityMessaging.Bots.Facades.Settings;
using Torlador.HighAvailabilityMessaging.Utilities;
using log4net;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.Bots.Config;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades.Settings
{
    public static class FeatureSenderBotFacadeSettingsFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("FeatureSenderBotFacadeSettingsFactory");

        /// <summary>
        /// Factory to create a FeatureSenderBotFacadeSettings from a config file.
        /// </summary>
        /// <param name="featureSentHandler">Handler for feature sent.</param>
        /// <param name="frameDeviceSentHandler">Handler for frame device sent.</param>
        /// <param name="maxConnectionAttemptsReachedHandler">Handler for reaching the maximum connection attempts.</param>
        public static FeatureSenderBotFacadeSettings Create(FeatureSenderBot.OnFeatureSentDelegate featureSentHandler,
            FeatureSenderBot.OnFrameDeviceSentDelegate frameDeviceSentHandler,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "FeatureSenderBotFacadeSettingsFactory.Create", featureSentHandler, frameDeviceSentHandler, maxConnectionAttemptsReachedHandler);

            Dictionary<string, string> configStore = ConfigParser.LoadConfig();

            FeatureSenderBotConfig botConfig = new FeatureSenderBotConfig(configStore);
            return new FeatureSenderBotFacadeSettings(botConfig,
                featureSentHandler,
                frameDeviceSentHandler,
                maxConnectionAttemptsReachedHandler);
        }
    }

    /// <summary>
    /// Simple config holder for all the configuration needed for primary and secondary bot facades.
    /// </summary>
    public class FeatureSenderBotFacadeSettings
    {
        private static readonly ILog LOG = LogManager.GetLogger("FeatureSenderBotFacadeSettings");

        /// <param name="botConfig">Primary bot configuration.</param>
        /// <param name="featureSentHandler">Handler for feature sent.</param>
        /// <param name="frameDeviceSentHandler">Handler for frame device sent.</param>
        /// <param name="maxConnectionAttemptsReachedHandler">Handler for reaching the maximum connection attempts.</param>
        public FeatureSenderBotFacadeSettings(FeatureSenderBotConfig botConfig, 
            FeatureSenderBot.OnFeatureSentDelegate featureSentHandler,
            FeatureSenderBot.OnFrameDeviceSentDelegate frameDeviceSentHandler,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "FeatureSenderBotFacadeSettings.ctor", botConfig, featureSentHandler, frameDeviceSentHandler, maxConnectionAttemptsReachedHandler);

            FeatureSenderBotConfig = botConfig;
            OnFeatureSentHandler = featureSentHandler;
            OnFrameDeviceSentHandler = frameDeviceSentHandler;
            OnMaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
        }

        public FeatureSenderBotConfig FeatureSenderBotConfig { get; set; }
        public FeatureSenderBot.OnFeatureSentDelegate OnFeatureSentHandler { get; set; }
        public FeatureSenderBot.OnFrameDeviceSentDelegate OnFrameDeviceSentHandler { get; set; }
        public AutoConnection.MaxConnectionAttemptsReachedDelegate OnMaxConnectionAttemptsReachedHandler { get; set; }
    }
}
