/*
 * Publishes tank volume samples through a PublishingAgent. The constructor points the agent's
 * frame-sent, serialization, connect and disconnect callbacks at this bot's private methods,
 * replacing any handlers set before. SendTankVolume only queues a FrameSampleTank; Start and Stop
 * start and stop publishing. When the agent reports a sent frame, Sample frames go to
 * OnTankSampleSentHandler if one is set, and connection changes are logged and forwarded to the
 * optional handlers. Start rethrows a failure, while Stop logs it and returns normally.
 */
using System;
using System.Linq;
using System.Text;

using log4net;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;



namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class TankSenderBot
    {
        private static readonly ILog LOG = LogManager.GetLogger("TankSenderBot");

        public TankSenderBot(TankSenderBotConfig botConfig, PublishingAgent tankVolumePublisher, OnTankSampleSentDelegate tankSampleSentHandler, string tankVolumeRoutingKey)
        {
            FunctionLogger.Log(LOG, "TankSenderBot.ctor", botConfig, tankVolumePublisher, tankSampleSentHandler, tankVolumeRoutingKey);

            SetRequiredMembers(botConfig, tankVolumePublisher, tankSampleSentHandler, tankVolumeRoutingKey);

        }

        public TankSenderBotConfig BotConfig { get; set; }

        public PublishingAgent TankVolumePublisher { get; set; }

        public delegate void OnConnectDelegate(TankSenderBot sender);
        public OnConnectDelegate OnConnectHandler { get; set; }
        public delegate void OnDisconnectDelegate(TankSenderBot sender);
        public OnDisconnectDelegate OnDisconnectHandler { get; set; }

        /// <summary>
        /// Receives the bot, the sample frame and the route it went out on.
        /// </summary>
        public delegate void OnTankSampleSentDelegate(TankSenderBot sender, FrameSample frameTankVolume, string route);
        public OnTankSampleSentDelegate OnTankSampleSentHandler { get; set; }


        /// <summary>
        /// The publisher must be non-null, because its handlers are assigned here.
        /// </summary>
        private void SetRequiredMembers(TankSenderBotConfig botConfig, PublishingAgent tankVolumePublisher, OnTankSampleSentDelegate tankSampleSentHandler, string tankVolumeRoutingKey)
        {
            BotConfig = botConfig;
            OnTankSampleSentHandler = tankSampleSentHandler;

            TankVolumePublisher = tankVolumePublisher;
            TankVolumePublisher.FrameSentHandler = OnTankVolumeFrameSent;
            TankVolumePublisher.SerializationHandler = OnSerialization;

            TankVolumePublisher.AutoConnection.ConnectHandler = OnConnect;
            TankVolumePublisher.AutoConnection.DisconnectHandler = OnDisconnect;
        }

        private void OnConnect(AutoConnection sender)
        {
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
            
            if (OnConnectHandler != null)
            {
                OnConnectHandler(this);
            }
        }

        private void OnDisconnect(AutoConnection sender)
        {

            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
            if (OnDisconnectHandler != null)
            {
                OnDisconnectHandler(this);
            }
        }

        /// <summary>
        /// Only Sample frames reach the handler, and only when one is set; every other frame type
        /// is dropped here.
        /// </summary>
        private void OnTankVolumeFrameSent(Frame frame, string route)
        {
            if (frame.Type != FrameType.Sample)
            {
                return;
            }

            // The as-cast relies on the Type field matching the runtime class of the frame.
            FrameSample frameTankVolume = frame as FrameSample;
            if (OnTankSampleSentHandler != null)
            {
                OnTankSampleSentHandler(this, frameTankVolume, route);
            }
        }

        /// <summary>
        /// Samples go on the wire as JSON text encoded as UTF-8 bytes.
        /// </summary>
        private byte[] OnSerialization(Frame frame)
        {
            string json = FrameHelper.ToJSON(frame);
            return Encoding.UTF8.GetBytes(json);
        }

        public void Start()
        {
            FunctionLogger.Log(LOG, "TankSenderBot.Start");

            try
            {
                // A start failure is logged and rethrown to the caller.
                TankVolumePublisher.StartPublishing();
            }
            catch (Exception exception)
            {
                LOG.Error("An unhandled exception occurred while starting the TankSenderBot", exception);
                throw;
            }
        }

        public void Stop()
        {
            FunctionLogger.Log(LOG, "TankSenderBot.Stop");

            // A stop failure is logged and not rethrown, so Stop always returns normally.
            try
            {
                TankVolumePublisher.StopPublishing();
            }
            catch (Exception exception)
            {
                LOG.Error("An unhandled exception occurred while stopping the TankSenderBot", exception);
            }
        }

        public void SendTankVolume(float tankVolume, float maxVolume, float rate)
        {
            FunctionLogger.Log(LOG, "TankSenderBot.SendTankVolume", tankVolume, maxVolume);

            // The volume, maximum and rate are packed into one sample frame. It is queued here and
            // sent later by the publisher.
            var frameTankVolume = new FrameSampleTank(tankVolume, maxVolume, rate);
            TankVolumePublisher.AddToOutbox(frameTankVolume);
        }
    }
}
