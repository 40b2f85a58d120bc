/*
 * Builds a FileStatusSenderBot: an auto-reconnecting connection takes host, port and virtual host
 * from the frame feature and retry count and delay from the config, gets the max-attempts handler
 * attached, and is wrapped in a PublishingAgent for the frame's exchange and topic. The config
 * supplies only those two retry values and is not passed to the bot.
 */
using log4net;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class FileStatusSenderBotFactory
    {
        /// <summary>
        /// Shares the bot's logger name, so factory entries appear alongside the bot's own.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger("FileStatusSenderBot");

        public static FileStatusSenderBot Create(FileStatusSenderBotConfig BotConfig, FrameFeature frameFeature, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // The password is logged only as a fixed mask.
            FunctionLogger.Log(LOG, "FileStatusSenderBot.Create", new object[] {BotConfig, frameFeature, deviceID, "********", maxConnectionAttemptsReachedHandler});

            var connection = ConnectionHelpers.CreateAutoConnection(frameFeature.Hostname,
                                         deviceID,
                                         password,
                                         frameFeature.Port,
                                         frameFeature.VirtualHost,
                                         BotConfig.PrimaryMaxConnectionAttempts,
                                         BotConfig.PrimaryReconnectDelay);
            connection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            var publisher = new PublishingAgent(connection,
                                                frameFeature.ExchangeName,
                                                deviceID,
                                                FileStatusSenderBotFactory.LOG,
                                                frameFeature.Topic);

            return new FileStatusSenderBot(publisher);
        }
    }
}
