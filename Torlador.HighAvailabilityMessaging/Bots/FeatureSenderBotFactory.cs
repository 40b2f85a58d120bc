using log4net;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    /// <summary>
    /// The factory for the FeatureSenderBot.
    /// </summary>
    public static class FeatureSenderBotFactory
    {
        // The LogContext
        private static readonly ILog LOG = LogManager.GetLogger("FeatureSenderBot");

        /// <summary>
        /// Creates a new FeatureSenderBot instance.
        /// </summary>
        /// <param name="botConfig">The bot's configuration.</param>
        /// <param name="featureSentHandler">The handler for sent features.</param>
        /// <param name="frameDeviceSentHandler">The handler for sent device frames.</param>
        /// <param name="replyTo">The reply to queue name.</param>
        /// <param name="maxConnectionAttemptsReachedHandler">The handler experiencing max connection attempt issues.</param>
        /// <returns>A new FeatureSenderBot instance.</returns>
        public static FeatureSenderBot Create(
            FeatureSenderBotConfig botConfig,
            FeatureSenderBot.OnFeatureSentDelegate featureSentHandler,
            FeatureSenderBot.OnFrameDeviceSentDelegate frameDeviceSentHandler, 
            string replyTo,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler
        )
        {
            FunctionLogger.Log(LOG, "FeatureSenderBotFactory.Create",
                botConfig,
                featureSentHandler,
                frameDeviceSentHandler,
                replyTo,
                maxConnectionAttemptsReachedHandler
            );

            var featureConnection = ConnectionHelpers.CreateAutoConnection(botConfig.TrafficControlBrokerHostName,
                botConfig.BrokerUsername,
                botConfig.BrokerPassword,
                botConfig.TrafficControlBrokerPort,
                botConfig.TrafficControlBrokerVirtualHost,
                botConfig.TrafficControlMaxConnectionAttempts,
                botConfig.TrafficControlReconnectDelay);
            featureConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            var publishingAgent = new PublishingAgent(featureConnection, botConfig.TrafficControlExchange, replyTo, LOG, botConfig.TrafficControlKey);

            return new FeatureSenderBot(botConfig, featureSentHandler, frameDeviceSentHandler, publishingAgent);
        }
    }
}
