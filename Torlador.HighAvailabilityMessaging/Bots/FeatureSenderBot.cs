using log4net;
using System;
using System.Text;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    /// <summary>
    /// The FeatureSenderBot. Sends features out.
    /// </summary>
    public class FeatureSenderBot
    {

        // The LogContext
        private static readonly ILog LOG = LogManager.GetLogger("FeatureSenderBot");

        // The feature sent delegate prototype.
        public delegate void OnFeatureSentDelegate(FeatureSenderBot caller, FrameFeature framefeature, string route);

        // The feature sent handler.
        public OnFeatureSentDelegate FeatureSentHandler { get; set; }

        // The frame device sent delegate prototype.
        public delegate void OnFrameDeviceSentDelegate(FeatureSenderBot caller, FrameDevice frameDevice, string route);

        // The frame device sent handler.
        public OnFrameDeviceSentDelegate FrameDeviceSentHandler { get; set; }

        // The bots config.
        private FeatureSenderBotConfig BotConfig { get; set; }

        // The feature publisher.
        private PublishingAgent FeaturePublisher { get; set; }

        // The routing key to use for this bot.
        private string FeatureRoutingKey { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="botConfig">The bot's configuration.</param>
        /// <param name="featureSentHandler">The handler for sent features.</param>
        /// <param name="frameDeviceSentHandler">The handler for sent device frames.</param>
        /// <param name="featurePublisher">The publishing agent.</param>
        public FeatureSenderBot(
            FeatureSenderBotConfig botConfig,
            OnFeatureSentDelegate featureSentHandler,
            OnFrameDeviceSentDelegate frameDeviceSentHandler,
            PublishingAgent featurePublisher
        )
        {
            FunctionLogger.Log(LOG, "FeatureSenderBot.ctor", botConfig, featureSentHandler, frameDeviceSentHandler, featurePublisher);

            SetRequiredMembers(botConfig, featureSentHandler, frameDeviceSentHandler, featurePublisher);
        }

        /// <summary>
        /// Sets the required members for this bot.
        /// </summary>
        /// <param name="botConfig">The bot's configuration.</param>
        /// <param name="featureSentHandler">The handler for sent features.</param>
        /// <param name="frameDeviceSentHandler">The handler for sent device frames.</param>
        /// <param name="featurePublisher">The publishing agent.</param>
        private void SetRequiredMembers(
            FeatureSenderBotConfig botConfig,
            OnFeatureSentDelegate featureSentHandler,
            OnFrameDeviceSentDelegate frameDeviceSentHandler,
            PublishingAgent featurePublisher
        )
        {
            BotConfig = botConfig;

            FeaturePublisher = featurePublisher;

            FeaturePublisher.FrameSentHandler = OnFrameSent;
            FeaturePublisher.SerializationHandler = OnSerialization;

            FeatureSentHandler = featureSentHandler;
            FrameDeviceSentHandler = frameDeviceSentHandler;
        }

        /// <summary>
        /// The handler that gets called when an outbound frame is published.
        /// </summary>
        /// <param name="frame">The published frame.</param>
        /// <param name="route">The route the frame was published on.</param>
        private void OnFrameSent(Frame frame, string route)
        {
            switch (frame.Type)
            {
                case FrameType.Feature:
                    {
                        var featureFrame = frame as FrameFeature;
                        if (FeatureSentHandler != null)
                        {
                            FeatureSentHandler(this, featureFrame, route);
                        }
                        
                        break;
                    }
                case FrameType.Device:
                    {
                        var deviceFrame = frame as FrameDevice;
                        if (FrameDeviceSentHandler != null)
                        {
                            FrameDeviceSentHandler(this, deviceFrame, route);
                        }
                        
                        break;
                    }
            }
        }

        /// <summary>
        /// The serialization handler.
        /// </summary>
        /// <param name="frame">The frame to serialize.</param>
        /// <returns>The frame as UTF-8 encoded JSON.</returns>
        private byte[] OnSerialization(Frame frame)
        {
            var wireData = FrameHelper.ToJSON(frame);
            return Encoding.UTF8.GetBytes(wireData);
        }

        /// <summary>
        /// Start publishing features.
        /// </summary>
        public void StartSendingFeatures()
        {
            FunctionLogger.Log(LOG, "FeatureSenderBot.StartSendingFeatures");

            try
            {

                FeaturePublisher.StartPublishing();

            }
            catch (Exception caughtException)
            {

                LOG.Error("An unhandled exception occurred while starting the FeatureSenderBot", caughtException);
                throw;

            }
        }

         /// <summary>
         /// Stop publishing features.
         /// </summary>
        public void StopSendingFeatures()
        {
            FunctionLogger.Log(LOG, "FeatureSenderBot.StopSendingFeatures");

            try
            {

                FeaturePublisher.StopPublishing();

            }
            catch (Exception caughtException)
            {

                LOG.Error("An unhandled exception occurred while stopping the FeatureSenderBot", caughtException);
                throw;

            }
        }

        /// <summary>
        /// Send a frame feature.
        /// </summary>
        /// <param name="deviceName">The device's name.</param>
        /// <param name="featureType">The feature type.</param>
        /// <param name="featureRoleType">The feature role type.</param>
        /// <param name="Active">Whether the feature is active or not.</param>
        public void SendFrameFeature(string deviceName, BotType featureType, BotRoleType featureRoleType, bool Active)
        {
            var featureFrame = new FrameFeature();
            featureFrame.DeviceName = deviceName;
            featureFrame.FeatureType = featureType;
            featureFrame.FeatureRoleType = featureRoleType;
            featureFrame.Active = Active;
            FeaturePublisher.AddToOutbox(featureFrame);
        }

        /// <summary>
        /// Send an active FrameDevice.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <param name="password">The device's password.</param>
        public void SendActiveDeviceFrame(string deviceName, string password)
        {
            var deviceFrame = new FrameDevice(deviceName, password);
            FeaturePublisher.AddToOutbox(deviceFrame);
        }

        /// <summary>
        /// Send an inactive FrameDevice.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        public void SendInactiveDeviceFrame(string deviceName)
        {
            var deviceFrame = new FrameDevice(deviceName);
            deviceFrame.Active = false;
            FeaturePublisher.AddToOutbox(deviceFrame);
        }
    }
}
