/*
 * Receives job event frames from a broker queue through a SubscriptionAgent and passes them to a
 * delegate supplied by the caller. The constructor registers the bot's private callbacks on the
 * agent and its AutoConnection. Incoming bytes flow through OnDeserialization, then
 * OnFrameReceived, then JobReceived. Connect and disconnect notices are logged and forwarded to
 * the optional OnConnectHandler and OnDisconnectHandler. StartReceivingJobs and StopReceivingJobs
 * only delegate to the agent, logging and rethrowing any failure.
 */
using System;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Exceptions;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using log4net;
using RabbitMQ.Client;
using System.Text;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class JobListenerBot
    {
        private static readonly ILog LOG = LogManager.GetLogger("JobListenerBot");

        public delegate void OnConnectDelegate(JobListenerBot sender);
        public delegate void OnDisconnectDelegate(JobListenerBot sender);

        /// <summary>
        /// Receives the frame already cast to FrameEvent, together with the reply-to value that
        /// OnFrameReceived gets from the agent.
        /// </summary>
        public delegate void OnJobReceivedDelegate(JobListenerBot caller, FrameEvent frameJob, string replyTo);

        public JobListenerBot(JobBotConfig botConfig, SubscriptionAgent jobSubscription, OnJobReceivedDelegate jobReceived)
        {
            FunctionLogger.Log(LOG, "JobListenerBot.ctor", jobSubscription, jobReceived);
            
            SetRequiredMembers(botConfig, jobSubscription, jobReceived);
        }

        private JobBotConfig BotConfig { get; set; }
        private SubscriptionAgent JobSubscription { get; set; }
        private OnJobReceivedDelegate JobReceived { get; set; }

        public OnConnectDelegate OnConnectHandler
        {
            get;
            set;
        }

        public OnDisconnectDelegate OnDisconnectHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Assigns, rather than adds, the bot's callbacks to the agent and its AutoConnection, so
        /// any handlers previously set on that agent are replaced and it reports to this bot alone.
        /// </summary>
        private void SetRequiredMembers(JobBotConfig botConfig, SubscriptionAgent jobSubscription, OnJobReceivedDelegate jobReceived)
        {
            BotConfig = botConfig;
            JobSubscription = jobSubscription;
            JobSubscription.FrameReceivedHandler = OnFrameReceived;
            JobSubscription.DeserializationHandler = OnDeserialization;
            JobSubscription.AutoConnection.ConnectHandler = OnConnect;
            JobSubscription.AutoConnection.DisconnectHandler = OnDisconnect;
            JobReceived = jobReceived;
        }

        #region Event Handling

        private void OnFrameReceived(IModel channel, Frame frame, string replyTo)
        {
            LOG.DebugFormat("Processing frame from inbox. [Frame: {0}]", frame);

            // Only Event frames reach JobReceived; any other frame type, such as a Sample frame
            // arriving on this queue, is logged as an error and dropped without notifying the
            // caller.
            if (frame.Type == FrameType.Event)
            {
                FrameEvent frameJob = frame as FrameEvent;
                // A null JobReceived is allowed; an Event frame is then accepted and silently
                // ignored.
                if (JobReceived != null)
                    JobReceived(this, frameJob, replyTo);
            }
            else
            {
                LOG.ErrorFormat("Received a frame of an unexpected type. Discarding. [Frame: {0}]", frame);
                return;
            }

        }

        /// <summary>
        /// Decodes the raw message body as UTF-8 JSON, the same encoding
        /// JobSenderBot.OnSerialization produces on the sending side.
        /// </summary>
        private Frame OnDeserialization(byte[] frameBytes)
        {
            string json = Encoding.UTF8.GetString(frameBytes);
            return FrameHelper.FromJSON(json);
        }

        #endregion

        #region Connection Handling

        /// <summary>
        /// Reports the host, virtual host and user name taken from the AutoConnection's
        /// ConnectionFactory, then calls OnConnectHandler with this bot, not the connection, when a
        /// handler is set.
        /// </summary>
        private void OnConnect(AutoConnection sender)
        {
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
            if (OnConnectHandler != null)
                OnConnectHandler(this);
        }

        private void OnDisconnect(AutoConnection sender)
        {
            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
            if (OnDisconnectHandler != null)
                OnDisconnectHandler(this);

        }

        #endregion

        public void StartReceivingJobs()
        {
            FunctionLogger.Log(LOG, "JobListenerBot.StartReceivingJobs");
            // Failures are logged and rethrown with a bare throw, so the caller sees the original
            // exception and stack trace.
            try
            {
                JobSubscription.StartSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while starting the JobListenerBot", e);
                throw;
            }
        }

        public void StopReceivingJobs()
        {
            FunctionLogger.Log(LOG, "JobListenerBot.StopReceivingJobs");
            // Uses the same log-and-rethrow handling as StartReceivingJobs, so a stop failure
            // still reaches the caller.
            try
            {
                JobSubscription.StopSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while stopping the JobListenerBot", e);
                throw;
            }
        }

    }
}
