using log4net;
using RabbitMQ.Client;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Utilities;
using System.Text;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    /// <summary>
    /// The WebPageListenerBot. Listens for web pages.
    /// </summary>
    public class WebPageListenerBot
    {
        // The LogContext
        private static readonly ILog LOG = LogManager.GetLogger("WebPageListenerBot");
        
        public delegate void OnConnectDelegate(WebPageListenerBot sender);

        public delegate void OnDisconnectDelegate(WebPageListenerBot sender);

        // The web page delegate prototype.
        public delegate void OnWebPageReceivedDelegate(WebPageListenerBot caller, FrameEventWebPage frameWebPage, string replyTo);

        // The web page handler.
        private OnWebPageReceivedDelegate WebPageReceived { get; set; }

        // The bots config
        private WebPageBotConfig BotConfig { get; set; }

        // The web page subscription.
        private SubscriptionAgent WebPageSubscription { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="botConfig">The bot's configuration.</param>
        /// <param name="webPageSubscription">The subscriber to use.</param>
        /// <param name="webPageReceived">The web page received handler.</param>
        public WebPageListenerBot(
            WebPageBotConfig botConfig,
            SubscriptionAgent webPageSubscription,
            OnWebPageReceivedDelegate webPageReceived)
        {
            FunctionLogger.Log(LOG, "WebPageListenerBot.ctor", webPageSubscription, webPageReceived);
			
            SetRequiredMembers(botConfig, webPageSubscription, webPageReceived);
        }

        /// <summary>
        /// Sets the required members for this bot.
        /// </summary>
        /// <param name="botConfig">The bot's configuration.</param>
        /// <param name="webPageSubscription">The subscriber to use.</param>
        /// <param name="webPageReceived">The web page received handler.</param>
        private void SetRequiredMembers(
            WebPageBotConfig botConfig,
            SubscriptionAgent webPageSubscription,
            OnWebPageReceivedDelegate webPageReceived)
        {
            BotConfig = botConfig;

            WebPageSubscription = webPageSubscription;

            WebPageSubscription.FrameReceivedHandler = OnFrameReceived;

            WebPageSubscription.AutoConnection.ConnectHandler = OnConnect;
            WebPageSubscription.AutoConnection.DisconnectHandler = OnDisconnect;

            WebPageReceived = webPageReceived;

            WebPageSubscription.DeserializationHandler = OnDeserialization;
        }

        /// <summary>
        /// The handler for inbound frames. As this is a potential callback for sent frames from the rabbit libs, 
        /// delegate handlers should not block and return swiftly.
        /// </summary>
        /// <param name="channel">The channel the frame was received on.</param>
        /// <param name="frame">The inbound frame.</param>
        private void OnFrameReceived(IModel channel, Frame frame, string replyTo)
        {
            LOG.DebugFormat("Processing frame from inbox. [Frame: {0}]", frame);

            switch (frame.Type)
            {
                case FrameType.Event:
                    {
                        var eventFrame = frame as FrameEvent;
                        switch (eventFrame.EventType)
                        {
                            case EventType.WebPage:
                            {
                                var webPageFrame = frame as FrameEventWebPage;
                                if (WebPageReceived != null)
                                {
                                    WebPageReceived(this, webPageFrame, replyTo);
                                }
                                return;
                            }
                        }
                        LOG.ErrorFormat("Received an event frame of an unexpected type. Discarding. [Event Frame: {0}]", eventFrame);
                        break;
                    }
                default:
                    LOG.ErrorFormat("Received a frame of an unexpected type. Discarding. [Frame: {0}]", frame);
                    break;
            }
        }

        /// <summary>
        /// The deserialization handler.
        /// </summary>
        /// <param name="frameBytes">The UTF-8 encoded JSON frame.</param>
        /// <returns>The deserialized frame.</returns>
        private Frame OnDeserialization(byte[] frameBytes)
        {
            var wireData = Encoding.UTF8.GetString(frameBytes);
            return FrameHelper.FromJSON(wireData);
        }

        //
        // Connection handlers
        //

        // The connect handler reference type
        public OnConnectDelegate OnConnectHandler { get; set; }

        private void OnConnect(AutoConnection sender)
        {
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]",
                sender.ConnectionFactory.HostName,
                sender.ConnectionFactory.VirtualHost,
                sender.ConnectionFactory.UserName);

            if (OnConnectHandler != null)
            {
                OnConnectHandler(this);
            }
        }

        // The disconnect handler reference type
        public OnDisconnectDelegate OnDisconnectHandler { get; set; }

        private void OnDisconnect(AutoConnection sender)
        {
            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]",
                sender.ConnectionFactory.HostName,
                sender.ConnectionFactory.VirtualHost,
                sender.ConnectionFactory.UserName);

            if (OnDisconnectHandler != null)
            {
                OnDisconnectHandler(this);
            }
        }

        /// <summary>
        /// Start the receiving of web pages asynchronously.
        /// </summary>
        public void StartReceivingWebPages()
        {
            FunctionLogger.Log(LOG, "WebPageListenerBot.StartReceivingWebPages");

            try
            {

                WebPageSubscription.StartSubscription();

            }
            catch (System.Exception caughtException)
            {

                LOG.Error("An unhandled exception occurred while starting the WebPageListenerBot", caughtException);
                throw;

            }
        }

        /// <summary>
        /// Stop the receiving of web pages.
        /// </summary>
        public void StopReceivingWebPages()
        {
            FunctionLogger.Log(LOG, "WebPageListenerBot.StopReceivingWebPages");

            try
            {

                WebPageSubscription.StopSubscription();

            }
            catch (System.Exception caughtException)
            {

                LOG.Error("An unhandled exception occurred while stopping the WebPageListenerBot", caughtException);
                throw;

            }
        }
    }
}
