using log4net;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    /// <summary>
    /// The factory for the WebPageListenerBot.
    /// </summary>
    public static class WebPageListenerBotFactory
    {
        // The LogContext
        private static readonly ILog LOG = LogManager.GetLogger("WebPageListenerBot");

        /// <summary>
        /// Creates a new WebPageListenerBot instance.
        /// </summary>
        /// <param name="botConfig">The bot's configuration.</param>
        /// <param name="frameFeature">The latest frame feature.</param>
        /// <param name="webPageReceived"> The received delegate.></param>
        /// <param name="deviceID">The device's ID.</param>
        /// <param name="password">The device's password.</param>
        /// <param name="maxConnectionAttemptsReachedHandler">The handler experiencing max connection attempt issues.</param>
        /// <returns>A new WebPageListenerBot instance.</returns>
        public static WebPageListenerBot Create(
            WebPageBotConfig botConfig,
            FrameFeature frameFeature,
            WebPageListenerBot.OnWebPageReceivedDelegate webPageReceived,
            string deviceID,
            string password,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler
        )
        {
            FunctionLogger.Log(LOG, "WebPageListenerBotFactory.Create",
                botConfig,
                frameFeature,
                webPageReceived,
                deviceID,
                "********",
                maxConnectionAttemptsReachedHandler
            );
			
            var autoConnection = ConnectionHelpers.CreateAutoConnection(
                frameFeature.Hostname,
                deviceID,
                password,
                frameFeature.Port,
                frameFeature.VirtualHost,
                botConfig.PrimaryMaxConnectionAttempts,
                botConfig.PrimaryReconnectDelay);
            autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            var subscriptionAgent = new SubscriptionAgent(autoConnection, frameFeature.QueueName);
            subscriptionAgent.RequestedHeartbeat = botConfig.RequestedHeartbeat;

            return new WebPageListenerBot(botConfig, subscriptionAgent, webPageReceived);
        }
    }
}
