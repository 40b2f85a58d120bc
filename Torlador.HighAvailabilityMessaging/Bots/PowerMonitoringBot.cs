/*
 * Listens on a broker subscription for event frames and forwards every one of them to a single
 * caller-supplied handler. The constructor attaches OnDeserialization, which reads a UTF-8 JSON
 * body into a Frame, and OnFrameReceived to the SubscriptionAgent. StartReceivingPower and
 * StopReceivingPower start and stop that agent. Unlike the file status listener, it does not look
 * at EventType, and it sets no connect or disconnect handlers on the connection.
 */
using System;
using System.Linq;
using System.Text;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Exceptions;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using RabbitMQ.Client;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class PowerMonitoringBot
    {
        /// <summary>
        /// The logger category is shared with PowerMonitoringBotFactory.
        /// </summary>
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("PowerMonitoringBot");

        public delegate void OnPowerReceivedDelegate(PowerMonitoringBot caller, FrameEvent framePower, string replyTo);

        #region Constructors

        public PowerMonitoringBot(PowerMonitoringBotConfig botConfig,
            SubscriptionAgent powerSubscription,
            OnPowerReceivedDelegate powerReceived)
        {
            FunctionLogger.Log(LOG, "PowerMonitoringBot.ctor", powerSubscription, powerReceived);
            SetRequiredMembers(botConfig, powerSubscription, powerReceived);
        }

        #endregion

        #region Private Properties

        private PowerMonitoringBotConfig BotConfig { get; set; }

        private SubscriptionAgent PowerSubscription { get; set; }

        /// <summary>
        /// This may be null, in which case event frames are still logged at debug level and then
        /// dropped.
        /// </summary>
        private OnPowerReceivedDelegate PowerReceived { get; set; }

        #endregion

        #region Private Methods

        private void SetRequiredMembers(PowerMonitoringBotConfig botConfig, SubscriptionAgent powerSubscription, OnPowerReceivedDelegate powerReceived)
        {
            this.BotConfig = botConfig;
            // A null powerSubscription fails here with a NullReferenceException, and the handlers
            // assigned below replace any the agent already had.
            this.PowerSubscription = powerSubscription;
            this.PowerSubscription.FrameReceivedHandler = OnFrameReceived;  //This is the function that will be called when a frame is processed. Usually a real application 
                                                                            //will provide one of these to do the work on a frame.
            this.PowerReceived = powerReceived;
            PowerSubscription.DeserializationHandler = OnDeserialization;
        }

        /// <summary>
        /// Any frame whose Type is Event is cast to FrameEvent and passed on with its replyTo,
        /// whatever its EventType; other frame types are logged as errors and discarded.
        /// </summary>
        private void OnFrameReceived(IModel channel, Frame frame, string replyTo)
        {
            LOG.DebugFormat("Processing frame from inbox. [Frame: {0}]", frame);

            if (frame.Type == FrameType.Event)
            {
                FrameEvent framePower = frame as FrameEvent;
                if (PowerReceived != null)
                {
                    PowerReceived(this, framePower, replyTo);
                }
            }
            else
            {
                LOG.ErrorFormat("Received a frame of an unexpected type. Discarding. [Frame: {0}]", frame);
            }
        }

        /// <summary>
        /// Decoding the JSON is left to FrameHelper.FromJSON; the bytes must be UTF-8.
        /// </summary>
        private Frame OnDeserialization(byte[] frameBytes)
        {
            string jsonString = System.Text.Encoding.UTF8.GetString(frameBytes);
            return FrameHelper.FromJSON(jsonString);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Exceptions are logged and rethrown with the original stack trace; StopReceivingPower
        /// does the same around StopSubscription.
        /// </summary>
        public void StartReceivingPower()
        {
            FunctionLogger.Log(LOG, "PowerMonitoringBot.StartReceivingPower");
            try
            {
                PowerSubscription.StartSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while starting the PowerMonitoringBot", e);
                throw;
            }
        }

        public void StopReceivingPower()
        {
            FunctionLogger.Log(LOG, "PowerMonitoringBot.StopReceivingPower");
            try
            {
                PowerSubscription.StopSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while stopping the PowerMonitoringBot", e);
                throw;
            }
        }

        #endregion
    }
}
