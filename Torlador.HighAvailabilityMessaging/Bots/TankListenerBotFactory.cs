/*
 * Creates a TankListenerBot for one feature. It opens an AutoConnection with the feature's host,
 * port and virtual host, the device ID and password, and the configured attempt limit and
 * reconnect delay. It then attaches the max-attempts handler and subscribes to the feature's queue
 * with the configured heartbeat. Finally it passes the agent to the bot, whose constructor
 * installs its own callbacks on it.
 */
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using RabbitMQ.Client;
using log4net;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class TankListenerBotFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("TankListenerBot");

        public static TankListenerBot Create(TankListenerBotConfig botConfig, FrameFeature frameFeature, TankListenerBot.OnTankVolumeReceivedDelegate tankVolumeReceived, string deviceId, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // The password argument is logged as a fixed mask rather than its value.
            FunctionLogger.Log(LOG, "TankListenerBotFactory.Create", botConfig, frameFeature, tankVolumeReceived, deviceId, "********", maxConnectionAttemptsReachedHandler);

            AutoConnection autoConnection = ConnectionHelpers.CreateAutoConnection(frameFeature.Hostname, deviceId, password, frameFeature.Port, frameFeature.VirtualHost, 
                botConfig.PrimaryMaxConnectionAttempts, botConfig.PrimaryReconnectDelay);
            autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            SubscriptionAgent tankVolumeSubscription = new SubscriptionAgent(autoConnection, frameFeature.QueueName);
            // The heartbeat is set on the agent before the bot is constructed, so it is already in
            // place when the bot's Start begins the subscription.
            tankVolumeSubscription.RequestedHeartbeat = botConfig.RequestedHeartbeat;

            return new TankListenerBot(
                botConfig, 
                tankVolumeSubscription,
                tankVolumeReceived);
        }
    }
}
