/*
 * Builds FileListenerBot instances that receive files from a broker queue. Every overload follows
 * the same path. It opens an AutoConnection using the host, port and virtual host from the frame
 * feature, the given credentials and the retry limits from the config. It then attaches the
 * max-attempts callback, wraps the connection in a SubscriptionAgent on the frame feature's queue
 * with the configured heartbeat, and passes that agent to the bot. The overloads differ only in
 * which optional callbacks reach the bot, and in whether the message check interval is passed.
 */
using log4net;
using Torlador.HighAvailabilityMessaging;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class FileListenerBotFactory
    {
        /// <summary>
        /// This logger is also passed to each SubscriptionAgent built here, so the agents' log
        /// output appears under this logger name.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger("FileListenerBot");

        /// <summary>
        /// Constructs a new FileListenerBot
        /// </summary>
        public static FileListenerBot Create(FileListenerBotConfig config, FrameFeature featureFrame, FileListenerBot.OnFileReceivedDelegate fileReceivedHandler,
            string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // The password is not among the logged arguments.
            FunctionLogger.Log(LOG, "FileListenerBot.Create", config, featureFrame, fileReceivedHandler, deviceID, maxConnectionAttemptsReachedHandler);

            // Arguments are evaluated left to right, so a missing PrimaryMaxConnectionAttempts or
            // PrimaryReconnectDelay key throws ConfigKeyNotFound before any connection object is
            // created.
            var autoConnection = ConnectionHelpers.CreateAutoConnection(featureFrame.Hostname, deviceID, password,
                featureFrame.Port, featureFrame.VirtualHost, config.PrimaryMaxConnectionAttempts, config.PrimaryReconnectDelay);

            // The callback is set before the connection is handed to the agent and the bot.
            autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            // This uses the three-argument agent constructor, so config.MessageCheckInterval is
            // not read on this path.
            var receiver = new SubscriptionAgent(autoConnection, featureFrame.QueueName, LOG);
            // Falls back to SubscriptionAgent.HEARTBEATINTERVAL when the config has no
            // RequestedHeartbeat key, and throws when the value is not a valid ushort.
            receiver.RequestedHeartbeat = config.RequestedHeartbeat;


            // Reading TempFileDirectory throws DirectoryNotFoundException when the configured
            // directory does not exist, and yields the system temp path when the key is absent.
            return new FileListenerBot(receiver, fileReceivedHandler, config.TempFileDirectory);
        }

        /// <summary>
        /// Works like the first overload but also passes a per-part callback and the configured
        /// message check interval, which is 0 when its key is missing.
        /// </summary>
        public static FileListenerBot Create(FileListenerBotConfig config, FrameFeature featureFrame, FileListenerBot.OnFileReceivedDelegate fileReceivedHandler, FileListenerBot.OnPartReceivedDelegate fileFrameReceivedHandler,
            string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "FileListenerBot.Create", config, featureFrame, fileReceivedHandler, fileFrameReceivedHandler, deviceID, maxConnectionAttemptsReachedHandler);

            var autoConnection = ConnectionHelpers.CreateAutoConnection(featureFrame.Hostname, deviceID, password,
                featureFrame.Port, featureFrame.VirtualHost, config.PrimaryMaxConnectionAttempts, config.PrimaryReconnectDelay);

            autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            var receiver = new SubscriptionAgent(autoConnection, featureFrame.QueueName, LOG, config.MessageCheckInterval);
            receiver.RequestedHeartbeat = config.RequestedHeartbeat;


            return new FileListenerBot(receiver, fileReceivedHandler, config.TempFileDirectory, fileFrameReceivedHandler);
        }

        /// <summary>
        /// Adds connect, disconnect and new-config callbacks to the set used by the second
        /// overload.
        /// </summary>
        public static FileListenerBot Create(FileListenerBotConfig config, FrameFeature featureFrame, FileListenerBot.OnFileReceivedDelegate fileReceivedHandler, FileListenerBot.OnPartReceivedDelegate fileFrameReceivedHandler,
			FileListenerBot.OnConnectDelegate connectHandler, FileListenerBot.OnDisconnectDelegate disconnectHandler, FileListenerBot.OnConfigReceivedDelegate newConfigHandler,
            string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "FileListenerBot.Create", config, featureFrame, fileReceivedHandler, fileFrameReceivedHandler, connectHandler, disconnectHandler, newConfigHandler, deviceID, maxConnectionAttemptsReachedHandler);

            var autoConnection = ConnectionHelpers.CreateAutoConnection(featureFrame.Hostname, deviceID, password,
                featureFrame.Port, featureFrame.VirtualHost, config.PrimaryMaxConnectionAttempts, config.PrimaryReconnectDelay);

            autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            var receiver = new SubscriptionAgent(autoConnection, featureFrame.QueueName, LOG, config.MessageCheckInterval);
            receiver.RequestedHeartbeat = config.RequestedHeartbeat;


			return new FileListenerBot(receiver, fileReceivedHandler, config.TempFileDirectory, fileFrameReceivedHandler, connectHandler, disconnectHandler, newConfigHandler);
        }

		/// <summary>
		/// Works like the previous overload but without the new-config callback.
		/// </summary>
		public static FileListenerBot Create(FileListenerBotConfig config, FrameFeature featureFrame, FileListenerBot.OnFileReceivedDelegate fileReceivedHandler, FileListenerBot.OnPartReceivedDelegate fileFrameReceivedHandler,
			FileListenerBot.OnConnectDelegate connectHandler, FileListenerBot.OnDisconnectDelegate disconnectHandler,
			string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "FileListenerBot.Create", config, featureFrame, fileReceivedHandler, fileFrameReceivedHandler, connectHandler, disconnectHandler, deviceID, maxConnectionAttemptsReachedHandler);

			var autoConnection = ConnectionHelpers.CreateAutoConnection(featureFrame.Hostname, deviceID, password,
				featureFrame.Port, featureFrame.VirtualHost, config.PrimaryMaxConnectionAttempts, config.PrimaryReconnectDelay);

			autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

			var receiver = new SubscriptionAgent(autoConnection, featureFrame.QueueName, LOG, config.MessageCheckInterval);
			receiver.RequestedHeartbeat = config.RequestedHeartbeat;


			return new FileListenerBot(receiver, fileReceivedHandler, config.TempFileDirectory, fileFrameReceivedHandler, connectHandler, disconnectHandler);
		}
    }
}
