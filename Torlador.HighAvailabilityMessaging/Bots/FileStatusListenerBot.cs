/*
 * Receives file-transfer status events from a message broker and hands each one to the caller's
 * handler for that kind of event. The constructor registers the bot's private callbacks on the
 * given SubscriptionAgent and its AutoConnection. The agent turns incoming bytes into a Frame
 * through OnDeserialization and passes it to OnFrameReceived, which picks the handler by
 * EventType. Connect and disconnect notices are logged and then forwarded to the optional
 * OnConnectHandler and OnDisconnectHandler. StartListening and StopListening start and stop the
 * subscription, while the six event handlers are fixed at construction and null ones are skipped.
 */
using System;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Exceptions;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using RabbitMQ.Client;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class FileStatusListenerBot
    {
        /// <summary>
        /// The logger name is the same one FileStatusListenerBotFactory uses, so both write under
        /// one category.
        /// </summary>
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("FileStatusListenerBot");

        /// <summary>
        /// These handler fields are set once in SetRequiredMembers and exposed read-only; a null
        /// entry means events of that type are dropped without notice.
        /// </summary>
        private OnFileReceivedDelegate fileReceivedHandler;
        private OnFilePartReceivedDelegate filePartReceivedHandler;
        private OnFileSentDelegate fileSentHandler;
        private OnFilePartSentDelegate filePartSentHandler;
        private OnFileConverstionStartedDelegate fileConversionStartedHandler;
        private OnFileConversionCompletedDelegate fileConversionCompletedHandler;
        /// <summary>
        /// The constructor overwrites this agent's frame, deserialization, connect and disconnect
        /// handlers, so sharing one agent between bots leaves only the last bot's handlers
        /// attached.
        /// </summary>
        private SubscriptionAgent subscription;

        //Events handlers
        public delegate void OnFileReceivedDelegate(FileStatusListenerBot sender, FrameEventFileReceived fileReceivedCompleted, string replyTo);
        public delegate void OnFileSentDelegate(FileStatusListenerBot sender, FrameEventFileSent status, string replyTo);
        public delegate void OnFilePartReceivedDelegate(FileStatusListenerBot sender, FrameEventFilePartReceived status, string replyTo);
        public delegate void OnFilePartSentDelegate(FileStatusListenerBot sender, FrameEventFilePartSent status, string replyTo);
        public delegate void OnFileConverstionStartedDelegate(FileStatusListenerBot caller, FrameEventFileConversionStarted status, string replyTo);
        public delegate void OnFileConversionCompletedDelegate(FileStatusListenerBot caller, FrameEventFileConversionCompleted status, string replyTo);


        /// <summary>
        /// Every handler argument may be null; only a null subscription fails, with a
        /// NullReferenceException when SetRequiredMembers writes to it.
        /// </summary>
        public FileStatusListenerBot(
             SubscriptionAgent subscription,
             OnFileReceivedDelegate fileReceivedHandler,
             OnFilePartReceivedDelegate filePartReceivedHandler,
             OnFileSentDelegate fileSentHandler,
             OnFilePartSentDelegate filePartSentHandler,
             OnFileConverstionStartedDelegate fileConversionStartedHandler,
             OnFileConversionCompletedDelegate fileConversionCompletedHandler)
        {
            FunctionLogger.Log(LOG, "FileStatusListenerBot.ctor", subscription, fileReceivedHandler, filePartReceivedHandler,
                fileSentHandler, filePartSentHandler, fileConversionStartedHandler, fileConversionCompletedHandler);
            SetRequiredMembers(subscription,
                fileReceivedHandler,
                filePartReceivedHandler,
                fileSentHandler,
                filePartSentHandler,
                fileConversionStartedHandler,
                fileConversionCompletedHandler);
        }

        //Public Properties
        public OnFileReceivedDelegate FileReceivedHandler
        {
            get
            {
                return fileReceivedHandler;
            }

        }

        public OnFilePartReceivedDelegate FilePartReceivedHandler
        {
            get
            {
                return filePartReceivedHandler;
            }

        }

        public OnFileSentDelegate FileSentHandler
        {
            get
            {
                return fileSentHandler;
            }

        }

        public OnFilePartSentDelegate FilePartSentHandler
        {
            get
            {
                return filePartSentHandler;
            }

        }

        public OnFileConverstionStartedDelegate FileConversionStartedHandler
        {
            get
            {
                return fileConversionStartedHandler;
            }

        }

        public OnFileConversionCompletedDelegate FileConversionCompletedHandler
        {
            get
            {
                return fileConversionCompletedHandler;
            }

        }

        public SubscriptionAgent Subscription
        {
            get
            {
                return subscription;
            }

        }
        public delegate void OnConnectDelegate(FileStatusListenerBot sender);
        /// <summary>
        /// These are read each time a connect or disconnect happens, so they can be set or changed
        /// after construction, even after listening has started.
        /// </summary>
        public OnConnectDelegate OnConnectHandler { get; set; }
        public delegate void OnDisconnectDelegate(FileStatusListenerBot sender);
        public OnDisconnectDelegate OnDisconnectHandler { get; set; }

        //Private Methods
        private void SetRequiredMembers(SubscriptionAgent subscription,
            FileStatusListenerBot.OnFileReceivedDelegate fileReceivedHandler,
            FileStatusListenerBot.OnFilePartReceivedDelegate filePartReceivedHandler,
            FileStatusListenerBot.OnFileSentDelegate fileSentHandler,
            FileStatusListenerBot.OnFilePartSentDelegate filePartSentHandler,
            FileStatusListenerBot.OnFileConverstionStartedDelegate fileConversionStartedHandler,
            FileStatusListenerBot.OnFileConversionCompletedDelegate fileConversionCompletedHandler)
        {
            this.subscription = subscription;
            // The subscription calls OnDeserialization to turn raw bytes into a Frame and then
            // OnFrameReceived with that Frame; both are plain assignments that replace any earlier
            // handler.
            this.subscription.FrameReceivedHandler = OnFrameReceived;
            this.subscription.DeserializationHandler = OnDeserialization;

            this.subscription.AutoConnection.ConnectHandler = OnConnect;
            this.subscription.AutoConnection.DisconnectHandler = OnDisconnect;

            this.fileReceivedHandler = fileReceivedHandler;
            this.filePartReceivedHandler = filePartReceivedHandler;
            this.fileSentHandler = fileSentHandler;
            this.filePartSentHandler = filePartSentHandler;
            this.fileConversionStartedHandler = fileConversionStartedHandler;
            this.fileConversionCompletedHandler = fileConversionCompletedHandler;

        }

        /// <summary>
        /// Dispatches one deserialized frame: event frames go to the handler matching their
        /// EventType, while frames of any other type are logged as errors and dropped.
        /// </summary>
        private void OnFrameReceived(IModel channel, Frame frame, string replyTo)
        {

            LOG.DebugFormat("Processing frame from inbox. [Frame: {0}]", frame);

            if (frame.Type == FrameType.Event)
            {
                FrameEvent frameEvent = frame as FrameEvent;

                // For example, a frame whose EventType is FileSent is cast to FrameEventFileSent
                // and passed to fileSentHandler with the same replyTo; an event type with no case
                // here falls to default and is ignored without a log entry.
                switch (frameEvent.EventType)
                {
                    case EventType.FilePartSent:
                        FrameEventFilePartSent filePartSent = frameEvent as FrameEventFilePartSent;
                        // The null check lets callers pass null for events they do not care about.
                        if (filePartSentHandler != null)
                            filePartSentHandler(this, filePartSent, replyTo);
                        break;
                    case EventType.FilePartReceived:
                        FrameEventFilePartReceived filePartReceived = frameEvent as FrameEventFilePartReceived;
                        if (filePartReceivedHandler != null)
                            filePartReceivedHandler(this, filePartReceived, replyTo);
                        break;
                    case EventType.FileReceived:
                        FrameEventFileReceived fileReceived = frameEvent as FrameEventFileReceived;
                        if (fileReceivedHandler != null)
                            fileReceivedHandler(this, fileReceived, replyTo);
                        break;
                    case EventType.FileSent:
                        FrameEventFileSent fileSent = frameEvent as FrameEventFileSent;
                        if (fileSentHandler != null)
                            fileSentHandler(this, fileSent, replyTo);
                        break;
                    case EventType.FileConversionStarted:
                        FrameEventFileConversionStarted convertStarted = frameEvent as FrameEventFileConversionStarted;
                        if (fileConversionStartedHandler != null)
                            fileConversionStartedHandler(this, convertStarted, replyTo);
                        break;
                    case EventType.FileConversionCompleted:
                        FrameEventFileConversionCompleted convertCompleted = frameEvent as FrameEventFileConversionCompleted;
                        if (fileConversionCompletedHandler != null)
                            fileConversionCompletedHandler(this, convertCompleted, replyTo);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                LOG.ErrorFormat("Received a frame of an un-expected type. Discarding. [Frame: {0}]", frame);
            }
        }

        /// <summary>
        /// The message body must be UTF-8 encoded JSON; decoding it is left to
        /// FrameHelper.FromJSON, whose result OnFrameReceived inspects by Type and EventType.
        /// </summary>
        private Frame OnDeserialization(byte[] frameBytes)
        {
            string jsonString = System.Text.Encoding.UTF8.GetString(frameBytes);
            return FrameHelper.FromJSON(jsonString);
        }

        /// <summary>
        /// Logs the broker host, virtual host and user name from the connection's factory before
        /// notifying the optional OnConnectHandler; OnDisconnect mirrors this for disconnects.
        /// </summary>
        private void OnConnect(AutoConnection sender)
        {
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]",
                            sender.ConnectionFactory.HostName,
                            sender.ConnectionFactory.VirtualHost,
                            sender.ConnectionFactory.UserName);
            if (OnConnectHandler != null)
                OnConnectHandler(this);
        }

        private void OnDisconnect(AutoConnection sender)
        {
            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]",
                            sender.ConnectionFactory.HostName,
                            sender.ConnectionFactory.VirtualHost,
                            sender.ConnectionFactory.UserName);
            if (OnDisconnectHandler != null)
                OnDisconnectHandler(this);
        }

        /// <summary>
        /// Exceptions from StartSubscription are logged and rethrown with the original stack trace,
        /// so the caller still sees the failure.
        /// </summary>
        public void StartListening()
        {
            FunctionLogger.Log(LOG, "FileStatusListenerBot.StartListening");

            try
            {
                subscription.StartSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occured while begining to listen for files", e);
                throw;
            }
        }

        /// <summary>
        /// Unlike StartListening, failures here are not logged by the bot and propagate straight to
        /// the caller.
        /// </summary>
        public void StopListening()
        {
            FunctionLogger.Log(LOG, "FileStatusListenerBot.StopListening");
            subscription.StopSubscription();
        }
    }
}
