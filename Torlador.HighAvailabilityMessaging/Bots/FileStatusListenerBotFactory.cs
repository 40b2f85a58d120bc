/*
 * Assembles a FileStatusListenerBot. It builds an AutoConnection from the feature frame's host,
 * port and virtual host, together with the device ID, the password and the config's attempt limit
 * and reconnect delay. It then wraps that connection in a SubscriptionAgent on the feature's queue
 * and hands the agent and the six event handlers to the bot's constructor. The caller still has to
 * call StartListening.
 */
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class FileStatusListenerBotFactory
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("FileStatusListenerBot");

        public static FileStatusListenerBot Create(
            FileStatusListenerBotConfig BotConfig,
            FrameFeature featureFrame,
            FileStatusListenerBot.OnFileReceivedDelegate fileReceivedHandler,
            FileStatusListenerBot.OnFilePartReceivedDelegate filePartReceivedHandler,
            FileStatusListenerBot.OnFileSentDelegate fileSentHandler,
            FileStatusListenerBot.OnFilePartSentDelegate filePartSentHandler,
            FileStatusListenerBot.OnFileConverstionStartedDelegate fileConversionStartedHandler,
            FileStatusListenerBot.OnFileConversionCompletedDelegate fileConversionCompletedHandler,
            string deviceID,
            string password,
            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // The password argument is replaced by asterisks so this log entry does not contain
            // it.
            FunctionLogger.Log(LOG, "FileStatusListenerBot.Create", BotConfig, featureFrame, fileReceivedHandler, filePartReceivedHandler, fileSentHandler, filePartSentHandler,
                fileConversionStartedHandler, fileConversionCompletedHandler, deviceID, "********", maxConnectionAttemptsReachedHandler);

             AutoConnection connection = ConnectionHelpers.CreateAutoConnection(featureFrame.Hostname, deviceID, password, featureFrame.Port, featureFrame.VirtualHost, BotConfig.PrimaryMaxConnectionAttempts, BotConfig.PrimaryReconnectDelay);
             // The handler is attached directly to the connection; the bot itself neither sees nor
             // forwards this event.
             connection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

             // The queue name comes from the feature frame, and this agent then has its handlers
             // replaced by the bot's constructor.
             SubscriptionAgent subscription = new SubscriptionAgent(connection,
                 featureFrame.QueueName,
                 LOG);

            return new FileStatusListenerBot(
                subscription,
                fileReceivedHandler,
                filePartReceivedHandler,
                fileSentHandler,
                filePartSentHandler,
                fileConversionStartedHandler,
                fileConversionCompletedHandler);
        }
    }
}
