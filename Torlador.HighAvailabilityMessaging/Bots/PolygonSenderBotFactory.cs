/*
 * Builds a PolygonSenderBot on a new AutoConnection to the feature frame's host, port and virtual
 * host. The connection uses the device ID, the password and the config's attempt limit and
 * reconnect delay, and the max-attempts handler is attached straight to it.
 */
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class PolygonSenderBotFactory
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("PolygonSenderBot");

        public static PolygonSenderBot Create(
            PolygonBotConfig botConfig,
            FrameFeature frameFeature,
            PolygonSenderBot.OnPolygonSentDelegate polygonSentHandler,
            string deviceID,
            string password,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // The password is masked with asterisks in this log entry.
            FunctionLogger.Log(LOG, "PolygonSenderBotFactory.Create", botConfig, frameFeature, polygonSentHandler, deviceID, "********", maxConnectionAttemptsReachedHandler);

            AutoConnection connection = ConnectionHelpers.CreateAutoConnection(frameFeature.Hostname, deviceID, password, frameFeature.Port, frameFeature.VirtualHost, botConfig.PrimaryMaxConnectionAttempts, botConfig.PrimaryReconnectDelay);
            connection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            // The feature topic is given to the agent and also passed to the bot as its routing
            // key; deviceID goes to the agent as well as to the connection.
            PublishingAgent agent = new PublishingAgent(connection,
                frameFeature.ExchangeName,
                deviceID,
                LOG,
                frameFeature.Topic);

            return new PolygonSenderBot(botConfig, polygonSentHandler, agent, frameFeature.Topic);

        }
    }
}
