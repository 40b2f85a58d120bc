/*
 * Builds a JobListenerBot from configuration and a feature description. It creates an
 * AutoConnection to the feature's host, port and virtual host, passing the device ID, the
 * password, and the configured attempt limit and reconnect delay. It attaches the max-attempts
 * handler, subscribes to the feature's queue with the configured heartbeat, and hands the agent to
 * the bot.
 */
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using log4net;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class JobListenerBotFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("JobListenerBot");

        public static JobListenerBot Create(JobBotConfig botConfig, FrameFeature frameFeature, JobListenerBot.OnJobReceivedDelegate jobReceived, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // The password is replaced by a fixed mask in the log call, so its value is not
            // written to the log.
            FunctionLogger.Log(LOG, "JobListenerBotFactory.Create", botConfig, frameFeature, jobReceived, deviceID, "********", maxConnectionAttemptsReachedHandler);

            AutoConnection autoConnection = ConnectionHelpers.CreateAutoConnection(frameFeature.Hostname, deviceID, password, frameFeature.Port, frameFeature.VirtualHost,
                botConfig.PrimaryMaxConnectionAttempts, botConfig.PrimaryReconnectDelay);
            // Set here because the bot itself only registers connect and disconnect handlers on
            // the connection.
            autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            SubscriptionAgent jobSubscription = new SubscriptionAgent(autoConnection, frameFeature.QueueName);
            jobSubscription.RequestedHeartbeat = botConfig.RequestedHeartbeat;

            return new JobListenerBot(botConfig, 
                jobSubscription, 
                jobReceived);
        }
    }
}
