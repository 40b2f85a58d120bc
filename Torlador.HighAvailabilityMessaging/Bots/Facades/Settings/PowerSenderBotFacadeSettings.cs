/*
 * Holds the values a power-sender facade needs: the bot config, the broker credentials, and the
 * callbacks for a sent power-off frame and for running out of connection attempts. The constructor
 * logs its arguments and copies each one into a public settable property, so any of them can be
 * replaced after construction.
 */
using log4net;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.Bots.Config;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades.Settings
{
    public class PowerSenderBotFacadeSettings
    {
        private static readonly ILog LOG = LogManager.GetLogger("PowerSenderBotFacadeSettings");

        public PowerSenderBotFacadeSettings(PowerSenderBotConfig botConfig,
                                            string brokerUsername,
                                            string brokerPassword,
                                            PowerSenderBot.OnPowerOffFrameSentDelegate powerOffSentHandler,
                                            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // A fixed mask takes the password's place in the logged arguments, so the real
            // password is never written to the log.
            FunctionLogger.Log(LOG, "PowerSenderBotFacadeSettings.ctor", botConfig, brokerUsername, "********", powerOffSentHandler, maxConnectionAttemptsReachedHandler);

            PowerSenderBotConfig = botConfig;
            BrokerUsername = brokerUsername;
            BrokerPassword = brokerPassword;
            OnPowerOffSentHandler = powerOffSentHandler;
            OnMaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
        }

        public PowerSenderBotConfig PowerSenderBotConfig { get; set; }

        public string BrokerUsername { get; set; }

        public string BrokerPassword { get; set; }

        public PowerSenderBot.OnPowerOffFrameSentDelegate OnPowerOffSentHandler { get; set; }

        public AutoConnection.MaxConnectionAttemptsReachedDelegate OnMaxConnectionAttemptsReachedHandler { get; set; }
    }
}
