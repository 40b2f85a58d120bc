/*
 * Builds a TankSenderBot whose publishing connection targets the broker described by a
 * FrameFeature. The host, port, virtual host, exchange and topic come from the feature, while the
 * attempt limit and reconnect delay come from the bot config. The caller's handler for running out
 * of attempts is attached to the connection before the agent and bot are built on top of it.
 */
using log4net;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Agents;



namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class TankSenderBotFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("TankSenderBot");

        public static TankSenderBot Create(TankSenderBotConfig botConfig, 
                                           FrameFeature frameFeature,
                                           TankSenderBot.OnTankSampleSentDelegate tankSampleSentHandler, 
                                           string deviceId, 
                                           string password,
                                           AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // A fixed mask takes the password's place in the logged arguments.
            FunctionLogger.Log(LOG, "TankSenderBotFactory.Create", botConfig, frameFeature, tankSampleSentHandler, 
                                deviceId, "********", maxConnectionAttemptsReachedHandler);

            // The broker address comes from the feature, but the retry limits are read from
            // botConfig's primary settings, so a missing key there makes Create throw
            // ConfigKeyNotFound.
            var publisherConnection = ConnectionHelpers.CreateAutoConnection(frameFeature.Hostname, 
                                                                             deviceId, password, 
                                                                             frameFeature.Port, 
                                                                             frameFeature.VirtualHost, 
                                                                             botConfig.PrimaryMaxConnectionAttempts, 
                                                                             botConfig.PrimaryReconnectDelay);
            // The handler is attached before publishing can begin, so running out of connection
            // attempts reaches the caller.
            publisherConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            // The feature's topic is used as the agent's routing argument, and the device ID is
            // passed to both the connection and the agent.
            var publishingAgent = new PublishingAgent(publisherConnection,
                                                      frameFeature.ExchangeName, 
                                                      deviceId, 
                                                      LOG, 
                                                      frameFeature.Topic);
            // The same topic is also handed to the bot as its tank volume routing key.
            return new TankSenderBot(botConfig, 
                                     publishingAgent,
                                     tankSampleSentHandler, 
                                     frameFeature.Topic);
        }
    }
}
