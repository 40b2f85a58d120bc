/*
 * Builds a PowerMonitoringBot on a new AutoConnection made from the feature frame's address, the
 * device ID, the password and the config's attempt limit and reconnect delay, subscribing to the
 * feature's queue.
 */
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class PowerMonitoringBotFactory
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("PowerMonitoringBot");

        public static PowerMonitoringBot Create(
            PowerMonitoringBotConfig botConfig,
            FrameFeature frameFeature,
            PowerMonitoringBot.OnPowerReceivedDelegate powerReceived,
            string deviceID,
            string password,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // The password is masked with asterisks in this log entry.
            FunctionLogger.Log(LOG, "PowerMonitoringBotFactory.Create", botConfig, frameFeature, powerReceived, deviceID, "********", maxConnectionAttemptsReachedHandler);

            AutoConnection connection = ConnectionHelpers.CreateAutoConnection(frameFeature.Hostname, deviceID, password, frameFeature.Port, frameFeature.VirtualHost, botConfig.PrimaryMaxConnectionAttempts, botConfig.PrimaryReconnectDelay);
            connection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            // This agent is built without a logger argument, unlike the one in the file status
            // factory.
            SubscriptionAgent subscription = new SubscriptionAgent(connection,
                frameFeature.QueueName);
            // The heartbeat comes from the config and is set on the agent before the bot exists,
            // so it is in place before StartReceivingPower can start the subscription.
            subscription.RequestedHeartbeat = botConfig.RequestedHeartbeat;

            return new PowerMonitoringBot(botConfig,
                subscription,
                powerReceived);

        }
    }
}
