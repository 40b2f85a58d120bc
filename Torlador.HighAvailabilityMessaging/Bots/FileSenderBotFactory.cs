/*
 * Builds FileSenderBot instances in three overloads that share the same wiring and differ only in
 * which callbacks reach the bot. Each creates an auto-reconnecting broker connection whose host,
 * port and virtual host come from the feature frame but whose retry count and delay come from the
 * bot config, attaches the max-attempts handler, wraps the connection in a PublishingAgent aimed
 * at the frame's exchange and topic, and hands that publisher together with the config to the bot.
 */
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Utilities;
using log4net;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class FileSenderBotFactory
    {
        /// <summary>
        /// Named after the bot rather than the factory, so the factory's log entries appear under
        /// the FileSenderBot logger name.
        /// </summary>
        private static readonly log4net.ILog LOG = LogManager.GetLogger("FileSenderBot");

        /// <summary>
        /// Simplest overload: only the whole-file-sent callback is passed to the bot.
        /// </summary>
        public static FileSenderBot Create(FileSenderBotConfig config, FrameFeature featureFrame, FileSenderBot.OnFileSentDelegate fileSentHandler, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // The password is replaced by a fixed mask in the logged arguments so it does not
            // reach the log; keep that mask in place if the argument list changes.
            FunctionLogger.Log(LOG, "FileSenderBot.Create", new object[] {config, featureFrame, fileSentHandler, deviceID, "********", maxConnectionAttemptsReachedHandler});

            // deviceID is passed with the password as the connection's credentials and is passed
            // again to the publisher below, so one value identifies the device for both.
            var connection = ConnectionHelpers.CreateAutoConnection(featureFrame.Hostname,
                                         deviceID,
                                         password,
                                         featureFrame.Port,
                                         featureFrame.VirtualHost,
                                         config.PrimaryMaxConnectionAttempts,
                                         config.PrimaryReconnectDelay);
            // Assigned on the connection before it is wrapped, so the bot and its publisher share
            // a connection that already carries the handler.
            connection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            var publisher = new PublishingAgent(connection,
                                                featureFrame.ExchangeName,
                                                deviceID,
                                                FileSenderBotFactory.LOG,
                                                featureFrame.Topic);

            return new FileSenderBot(config, publisher, fileSentHandler);
        }

        /// <summary>
        /// Adds a per-part callback, passed to the bot alongside the whole-file callback.
        /// </summary>
        public static FileSenderBot Create(FileSenderBotConfig config, FrameFeature featureFrame, FileSenderBot.OnFileSentDelegate fileSentHandler, FileSenderBot.OnPartSentDelegate fileFrameSentHandler, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "FileSenderBot.Create", new object[] {config, featureFrame, fileSentHandler, fileFrameSentHandler, deviceID, "********", maxConnectionAttemptsReachedHandler});

            var connection = ConnectionHelpers.CreateAutoConnection(featureFrame.Hostname,
                                         deviceID,
                                         password,
                                         featureFrame.Port,
                                         featureFrame.VirtualHost,
                                         config.PrimaryMaxConnectionAttempts,
                                         config.PrimaryReconnectDelay);
            connection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            var publisher = new PublishingAgent(connection,
                                                featureFrame.ExchangeName,
                                                deviceID,
                                                FileSenderBotFactory.LOG,
                                                featureFrame.Topic);

            return new FileSenderBot(config, publisher, fileSentHandler, fileFrameSentHandler);
        }

        /// <summary>
        /// Fullest overload: also passes connect and disconnect callbacks through to the bot; the
        /// connection and publisher built here are the same as in the other two.
        /// </summary>
        public static FileSenderBot Create(FileSenderBotConfig config, FrameFeature featureFrame, FileSenderBot.OnFileSentDelegate fileSentHandler, FileSenderBot.OnPartSentDelegate fileFrameSentHandler, FileSenderBot.OnConnectDelegate connectHandler, FileSenderBot.OnDisconnectDelegate disconnectHandler, string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "FileSenderBot.Create", new object[] {config, featureFrame, fileSentHandler, fileFrameSentHandler, connectHandler, disconnectHandler, deviceID, "********", maxConnectionAttemptsReachedHandler});

            var connection = ConnectionHelpers.CreateAutoConnection(featureFrame.Hostname,
                                         deviceID,
                                         password,
                                         featureFrame.Port,
                                         featureFrame.VirtualHost,
                                         config.PrimaryMaxConnectionAttempts,
                                         config.PrimaryReconnectDelay);
            connection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            var publisher = new PublishingAgent(connection,
                                                featureFrame.ExchangeName,
                                                deviceID,
                                                FileSenderBotFactory.LOG,
                                                featureFrame.Topic);

            return new FileSenderBot(config, publisher, fileSentHandler, fileFrameSentHandler, connectHandler, disconnectHandler);
        }
    }
}
