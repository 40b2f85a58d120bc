using System;
using System.IO;
using System.Timers;
using log4net;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Settings;
using Torlador.HighAvailabilityMessaging.MessagingTypes;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades
{
    public class FeatureSenderBotFacade
    {
        private static readonly ILog LOG = LogManager.GetLogger("FeatureSenderBotFacade");

        private static volatile FeatureSenderBotFacade instance;
        private static object syncRoot = new object();

        private FeatureSenderBot FeatureSenderBot { get; set; }

        /// <summary>
        /// A bot that is able to send FrameFeatures and FrameDevices to establish the features and devices available.
        /// </summary>
        /// <param name="facadeSettings">The settings used to create the bot.</param>
        protected FeatureSenderBotFacade(FeatureSenderBotFacadeSettings facadeSettings)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureSenderBotFacade.ctor", facadeSettings);

            FeatureSenderBot = FeatureSenderBotFactory.Create(
                facadeSettings.FeatureSenderBotConfig,
                facadeSettings.OnFeatureSentHandler,
                facadeSettings.OnFrameDeviceSentHandler,
                facadeSettings.FeatureSenderBotConfig.BrokerUsername,
                facadeSettings.OnMaxConnectionAttemptsReachedHandler
            );
        }

        /// <summary>
        /// Gets a live instance of the bot to allow you to start sending your features and devices to the traffic control.
        /// </summary>
        public static FeatureSenderBotFacade GetInstance(FeatureSenderBotFacadeSettings facadeSettings)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureSenderBotFacade.GetInstance", facadeSettings);

            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new FeatureSenderBotFacade(facadeSettings);
                        instance.FeatureSenderBot.StartSendingFeatures();
                    }
                }
            }

            return instance;
        }
        /// <summary>
        /// Shuts down the bot so that it is no longer available to send frames.
        /// </summary>
        public void Stop()
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureSenderBotFacade.Stop");

            FeatureSenderBot.StopSendingFeatures();
        }
        /// <summary>
        /// Sends a device frame that is active.
        /// </summary>
        /// <param name="deviceId">The unique ID of the device.</param>
        public void SendActiveDeviceFrame(string deviceId, string password)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureSenderBotFacade.SendActiveDeviceFrame", deviceId, "****");

            FeatureSenderBot.SendActiveDeviceFrame(deviceId, password);
        }
		
		/// <summary>
        /// Sends a device frame that is inactive.
        /// </summary>
        /// <param name="deviceId">The unique ID of the device.</param>
        public void SendInactiveDeviceFrame(string deviceId)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureSenderBotFacade.SendInactiveDeviceFrame", deviceId);

            FeatureSenderBot.SendInactiveDeviceFrame(deviceId);
        }

        /// <summary>
        /// Sends a featureFrame to establish the active and inactive state of this device.
        /// </summary>
        /// <param name="deviceName">The name of the device that this FrameFeature is declaring Active / Inactive featureRoleType, whether Traffic Control or VisionNCN or FrameArchiver should be interested in.</param>
        /// <param name="featureType">Type of the feature, e.g, FeedVideo or DatabaseInstance.</param>
        /// <param name="featureRoleType">The role of the feature e.g MasterVideoSource.</param>
        /// <param name="Active">Weather device is active or inactive.</param>
        public void SendFrameFeature(string deviceName, BotType featureType, BotRoleType featureRoleType, bool Active)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FeatureSenderBotFacade.SendFrameFeature", deviceName, featureType, featureRoleType, Active);

            FeatureSenderBot.SendFrameFeature(deviceName, featureType, featureRoleType, Active);
        }
    }
}
