/*
 * Receives tank volume samples from a broker queue through a SubscriptionAgent and hands them to a
 * delegate supplied by the caller. The constructor registers the bot's callbacks on the agent and
 * its AutoConnection. Each message is decoded from UTF-8 JSON and filtered first by frame type,
 * then by sample type. Only tank samples reach OnTankVolumeReceivedHandler. Start and Stop
 * delegate to the agent; Start rethrows failures, while Stop only logs them.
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
    public class TankListenerBot
    {
        private static readonly ILog LOG = LogManager.GetLogger("TankListenerBot");

        public delegate void OnConnectDelegate(TankListenerBot sender);
        public delegate void OnDisconnectDelegate(TankListenerBot sender);

        /// <summary>
        /// The frame is typed as FrameSample, but OnFrameReceived only delivers FrameSampleTank
        /// instances through it.
        /// </summary>
        public delegate void OnTankVolumeReceivedDelegate(TankListenerBot sender, FrameSample frameTankVolume, string replyTo);


        public TankListenerBot(TankListenerBotConfig botConfig, SubscriptionAgent tankVolumeSubscription, OnTankVolumeReceivedDelegate onTankVolumeReceived)
        {
            FunctionLogger.Log(LOG, "TankListenerBot.ctor", botConfig, tankVolumeSubscription, onTankVolumeReceived);

            SetRequiredMembers(botConfig, tankVolumeSubscription, onTankVolumeReceived);
        }

        /// <summary>
        /// Unlike in JobListenerBot, the config, agent and handler are public and settable.
        /// Assigning a new TankVolumeSubscription after construction leaves that agent without this
        /// bot's callbacks, because they are registered only in SetRequiredMembers.
        /// </summary>
        public TankListenerBotConfig BotConfig { get; set; }
        public SubscriptionAgent TankVolumeSubscription { get; set; }
        public OnConnectDelegate OnConnectHandler { get; set; }
        public OnDisconnectDelegate OnDisconnectHandler { get; set; }
        public OnTankVolumeReceivedDelegate OnTankVolumeReceivedHandler { get; set; }

        /// <summary>
        /// Assigns, rather than adds, the agent and connection handlers, so a handler previously
        /// registered on the same agent is replaced.
        /// </summary>
        private void SetRequiredMembers(TankListenerBotConfig botConfig, SubscriptionAgent tankVolumeSubscription, OnTankVolumeReceivedDelegate onTankVolumeReceived)
        {
            BotConfig = botConfig;
            TankVolumeSubscription = tankVolumeSubscription;
            TankVolumeSubscription.FrameReceivedHandler = OnFrameReceived;
            TankVolumeSubscription.DeserializationHandler = OnDeserialization;
            TankVolumeSubscription.AutoConnection.ConnectHandler = OnConnect;
            TankVolumeSubscription.AutoConnection.DisconnectHandler = OnDisconnect;
            OnTankVolumeReceivedHandler = onTankVolumeReceived;
        }

        #region Event Handling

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

        /// <summary>
        /// Expects UTF-8 JSON, the same format that JobSenderBot.OnSerialization writes for its
        /// frames.
        /// </summary>
        private Frame OnDeserialization(byte[] frameBytes)
        {
            string json = Encoding.UTF8.GetString(frameBytes);
            return FrameHelper.FromJSON(json);
        }

        private void OnFrameReceived(IModel channel, Frame frame, string replyTo)
        {
            LOG.DebugFormat("Processing frame from inbox. [Frame: {0}]", frame);

            // Filtering takes two steps. A Sample frame with a Tank sample type is forwarded. A
            // Sample frame of any other sample type is logged and dropped in the default branch.
            // Every non-Sample frame is logged and dropped in the else branch.
            if (frame.Type == FrameType.Sample)
            {
                FrameSample sampleFrame = frame as FrameSample;

                switch (sampleFrame.SampleType)
                {
                    case SampleType.Tank:
                        FrameSampleTank tankFrame = sampleFrame as FrameSampleTank;
                        // When no handler is set, tank samples are accepted and dropped without
                        // logging.
                        if (OnTankVolumeReceivedHandler != null)
                            OnTankVolumeReceivedHandler(this, tankFrame, replyTo);
                        break;
                    default:
                        LOG.ErrorFormat("Received a frame of an unexpected type. Discarding. [Frame: {0}]", sampleFrame);
                        break;
                }

            }
            else
            {
                LOG.ErrorFormat("Received a frame of an unexpected type. Discarding. [Frame: {0}]", frame);
                return;
            }
        }

        #endregion

        public void Start()
        {
            FunctionLogger.Log(LOG, "TankListenerBot.Start");
            // Start logs and rethrows the exception, so the caller learns that the subscription
            // did not start.
            try
            {
                TankVolumeSubscription.StartSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while starting the TankListenerBot.", e);
                throw;
            }
        }

        public void Stop()
        {
            FunctionLogger.Log(LOG, "TankListenerBot.Stop");
            // Stop logs the exception but does not rethrow it, so callers get no failure signal
            // from a failed stop.
            try
            {
                TankVolumeSubscription.StopSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while stopping the TankListenerBot", e);
            }
        }

    }
}
