/*
 * Builds PowerSenderBotFacadeSettings from the settings returned by ConfigParser.LoadConfig. Both
 * the bot config and the facade config wrap that same dictionary, and the caller's two handlers
 * are passed through unchanged.
 */
using log4net;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Configs;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades.Settings
{
    public static class PowerSenderBotFacadeSettingsFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("PowerSenderBotFacadeSettingsFactory");

        public static PowerSenderBotFacadeSettings Create(PowerSenderBot.OnPowerOffFrameSentDelegate powerOffSentHandler, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "PowerSenderBotFacadeSettingsFactory.Create");

            var configStore = ConfigParser.LoadConfig();
            var botConfig = new PowerSenderBotConfig(configStore);
            var facadeConfig = new PowerSenderBotFacadeConfig(configStore);

            // The broker credentials are read at this point. A missing BrokerUsername or
            // BrokerPassword key therefore throws ConfigKeyNotFound out of Create, while the bot
            // config's properties are not read until later.
            return new PowerSenderBotFacadeSettings(botConfig, facadeConfig.BrokerUsername, facadeConfig.BrokerPassword, powerOffSentHandler, maxConnectionAttemptsReachedHandler);
        }
    }
}
