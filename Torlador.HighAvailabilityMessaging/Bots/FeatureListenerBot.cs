/*
 * Routes feature frames received from a broker subscription to the callbacks the application has
 * assigned for each feature type, and replays cached features at startup. Setup hands the
 * subscription agent private methods for its frame, deserialization, connect and disconnect hooks.
 * An incoming message is decoded as UTF-8 JSON into a Frame, checked for the Feature type,
 * dispatched by HandleFeature, and then passed to the FeatureCache. StartListening starts the
 * subscription and then feeds each cached feature through the same HandleFeature dispatch with an
 * empty replyTo. A feature type whose callback is null is skipped without notice, so a bot reacts
 * only to the types whose delegates were set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.Exceptions;
using RabbitMQ.Client;
using log4net;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Bots.Feature;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;

namespace Torlador.HighAvailabilityMessaging.Bots
{
	/// <summary>
	/// This is the basic FeatureListenerBot class. Composed with <see cref="FeatureListenerBotFactory"/>, you can
	/// use a full FeatureListenerBot or one which has only the features the application needs.
	/// 
	/// Example:
	/// 	FeatureListenerBot listener = FeatureListenerBotFactory.CreateFull(...);
	/// 	listener.StartListening();
	/// </summary>
	public class FeatureListenerBot
	{
		/// <summary>
		/// Each feature delegate takes the bot, the feature and replyTo, which is the reply address
		/// from the incoming message, or an empty string when the feature is replayed from the
		/// cache.
		/// </summary>
		public delegate void OnDFTFrameFeatureReceivedDelegate(FeatureListenerBot caller, FrameFeature frameFeature,
			string replyTo);

		public delegate void OnWebBrowserFrameFeatureReceivedDelegate(FeatureListenerBot caller, FrameFeature frameFeature,
			string replyTo);

		public delegate void OnVNCFrameFeatureReceivedDelegate(FeatureListenerBot caller, FrameFeature frameFeature,
			string replyTo);

		public delegate void OnWebPageFrameFeatureReceivedDelegate(FeatureListenerBot caller, FrameFeature frameFeature,
			string replyTo);

		public delegate void OnJobFrameFeatureReceivedDelegate(FeatureListenerBot caller, FrameFeature frameFeature, 
			string replyTo);

		public delegate void OnPowerMonitoringFrameFeatureReceivedDelegate(FeatureListenerBot caller, FrameFeature frameFeature,
			string replyTo);

		public delegate void OnDFTStatusFrameFeatureReceivedDelegate(FeatureListenerBot caller,
			FrameFeature frameFeature, string replyTo);

		/// <summary>
		/// Unlike the feature delegates, this one carries a FrameEventPowerOff rather than a
		/// FrameFeature.
		/// </summary>
		public delegate void OnPowerOffFrameSentDelegate(FeatureListenerBot caller, FrameEventPowerOff powerOff,
			string replyTo);

		public delegate void OnPolygonDataFrameFeatureReceivedDelegate(FeatureListenerBot caller,
			FrameFeature frameFeature, string replyTo);

		public delegate void OnTankFrameFeatureReceivedDelegate(FeatureListenerBot caller, FrameFeature frameFeature,
			string replyTo);

		public delegate void OnConnectDelegate(FeatureListenerBot sender);
		public delegate void OnDisconnectDelegate(FeatureListenerBot sender);

		private static readonly ILog LOG = LogManager.GetLogger("FeatureListenerBot");

		/// <summary>
		/// Per-device store of features, built from the device id and the configured temp
		/// directory; live features are dumped into it and read back by DispenseCachedFeatures.
		/// </summary>
		private FeatureCache featureCache;

		public FeatureListenerBot(FeatureListenerBotConfig botConfig, SubscriptionAgent subscriber, string deviceId)
		{
			FunctionLogger.Log(LOG, "FeatureListenerBot.ctor", botConfig, subscriber, deviceId);
			SetRequiredMembers(botConfig, subscriber, deviceId);
		}

		#region Properties

		private FeatureListenerBotConfig BotConfig { get; set; }

		private SubscriptionAgent Subscriber { get; set; }
		/// <summary>
		/// These are plain settable delegate properties, not events, so each assignment replaces
		/// the previous handler rather than adding to it; the factory sets them after construction.
		/// </summary>
		public OnDFTFrameFeatureReceivedDelegate DFTFrameFeatureReceived { get; set; }
		public OnWebBrowserFrameFeatureReceivedDelegate WebBrowserFrameFeatureReceived { get; set; }
		public OnVNCFrameFeatureReceivedDelegate VNCFrameFeatureReceived { get; set; }
		public OnWebPageFrameFeatureReceivedDelegate WebPageFrameFeatureReceived { get; set; }
		public OnJobFrameFeatureReceivedDelegate JobFrameFeatureReceived { get; set; }
		public OnPowerMonitoringFrameFeatureReceivedDelegate PowerMonitoringFrameFeatureReceived { get; set; }
		public OnDFTStatusFrameFeatureReceivedDelegate DFTStatusFrameFeatureReceived { get; set; }
		public OnPowerOffFrameSentDelegate OnPowerOffFrameSentHandler { get; set; }
		public OnPolygonDataFrameFeatureReceivedDelegate PolygonDataFrameFeatureReceived { get; set; }
		public OnTankFrameFeatureReceivedDelegate TankFrameFeatureReceived { get; set; }

		public OnConnectDelegate OnConnectHandler { get; set; }
		public OnDisconnectDelegate OnDisconnectHandler { get; set; }

		#endregion

		/// <summary>
		/// Internal method to set all of the required members for this class.
		/// </summary>
		/// <param name="botConfig"></param>
		/// <param name="subscriber"></param>
		/// <param name="deviceId"></param>
		private void SetRequiredMembers(FeatureListenerBotConfig botConfig, SubscriptionAgent subscriber, string deviceId)
		{
			BotConfig = botConfig;
			Subscriber = subscriber;

			// Created before the hooks below are assigned, because OnFrameReceived calls
			// featureCache.DumpFeature on every feature frame.
			featureCache = new FeatureCache(deviceId, BotConfig.TempFileDirectory);
			
			// These assignments overwrite whatever hooks the agent already had, so a
			// SubscriptionAgent drives only the last FeatureListenerBot built with it.
			Subscriber.FrameReceivedHandler = OnFrameReceived;
			Subscriber.DeserializationHandler = OnDeserialization;
			Subscriber.AutoConnection.ConnectHandler = OnConnect;
			Subscriber.AutoConnection.DisconnectHandler = OnDisconnect;
		}

		/// <summary>
		/// Send cached features back through as though they came from a channel.
		/// </summary>
		private void DispenseCachedFeatures()
		{
			// Features come back grouped by BotType and then BotRoleType, so at most one feature
			// per type and role pair is replayed.
			Dictionary<BotType, Dictionary<BotRoleType, FrameFeature>> features = featureCache.LoadFeatures();

			foreach(BotType featureType in features.Keys)
			{
				foreach(BotRoleType role in features[featureType].Keys)
				{
					FrameFeature frameFeature = features[featureType][role];
					// The empty replyTo tells handlers there is no sender to answer; replayed
					// features are not dumped to the cache again, unlike live ones.
					HandleFeature(frameFeature, "");
				}
			}
		}

		/// <summary>
		/// Internal method to send a feature back to the right delegate.
		/// </summary>
		/// <param name="frameFeature"></param>
		/// <param name="replyTo"></param>
		private void HandleFeature(FrameFeature frameFeature, string replyTo)
		{
			// Nine feature types have a case; a type with no case, or whose handler is null, is
			// dropped without logging, unlike non-feature frames in OnFrameReceived.
			switch (frameFeature.FeatureType)
			{
				case BotType.DFT:
					if (DFTFrameFeatureReceived != null)
					{
						DFTFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				case BotType.DFTStatus:
					if (DFTStatusFrameFeatureReceived != null)
					{
						DFTStatusFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				case BotType.WebBrowser:
					if (WebBrowserFrameFeatureReceived != null)
					{
						WebBrowserFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				case BotType.VNC:
					if (VNCFrameFeatureReceived != null)
					{
						VNCFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				case BotType.WebPage:
					if (WebPageFrameFeatureReceived != null)
					{
						WebPageFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				case BotType.Job:
					if (JobFrameFeatureReceived != null)
					{
						JobFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				case BotType.PolygonData:
					if (PolygonDataFrameFeatureReceived != null)
					{
						PolygonDataFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				case BotType.PowerMonitoring:
					if (PowerMonitoringFrameFeatureReceived != null)
					{
						PowerMonitoringFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				case BotType.Tank:
					if (TankFrameFeatureReceived != null)
					{
						TankFrameFeatureReceived(this, frameFeature, replyTo);
					}
					break;
				default:
					return;
			}
		}

		#region Broker Connection

		/// <summary>
		/// Internal method to process frames arriving from clients. This will check the frame for a feature
		/// and alert the application or try another delegate.
		/// </summary>
		/// <param name="channel"></param>
		/// <param name="frame"></param>
		/// <param name="replyTo"></param>
		private void OnFrameReceived(IModel channel, Frame frame, string replyTo)
		{
			LOG.DebugFormat("Processing frame from inbox. [Frame: {0}]", frame);
			// Only Feature frames reach HandleFeature; any other frame type is logged as an error
			// and discarded.
			switch (frame.Type)
			{
				case FrameType.Feature:
					// The handler runs before DumpFeature, so if a handler throws, the exception
					// leaves this method and that feature is not cached.
					FrameFeature frameFeature = (FrameFeature)frame;
					HandleFeature(frameFeature, replyTo);
					featureCache.DumpFeature(frameFeature);
					break;
				default:
					LOG.ErrorFormat("Received a frame of an unexpected type. Discarding. [Frame: {0}]", frame);
					break;
			}
		}

		/// <summary>
		/// Internal method to deserialize messages into frames.
		/// </summary>
		/// <param name="frameBytes"></param>
		/// <returns></returns>
		private Frame OnDeserialization(byte[] frameBytes)
		{
			// FrameHelper.FromJSON picks the concrete Frame type; OnFrameReceived relies on this
			// when it casts a Feature frame to FrameFeature.
			string frameJson = Encoding.UTF8.GetString(frameBytes);
			return FrameHelper.FromJSON(frameJson);
		}

		private void OnConnect(AutoConnection sender)
		{
			// Host, virtual host and user name are logged; the password is not.
			LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName,
				sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
			if (OnConnectHandler != null)
			{
				OnConnectHandler(this);
			}
		}

		private void OnDisconnect(AutoConnection sender)
		{
			LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName,
				sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
			if (OnDisconnectHandler != null)
			{
				OnDisconnectHandler(this);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Starts the FeatureListenerBot, this will set it to begin processing frames and features.
		/// This will also reload and resend any features cached in the tmp directory.
		/// </summary>
		public void StartListening()
		{
			FunctionLogger.Log(LOG, "FeatureListenerBot.Start");
			try
			{
				// The subscription starts before the cached features are replayed; if
				// StartSubscription throws, nothing is replayed, and the exception is logged and
				// rethrown to the caller.
				this.Subscriber.StartSubscription();
				DispenseCachedFeatures();
			}
			catch (Exception ex)
			{
				LOG.Error("An unhandled exception occurred while starting the FeatureListenerBot", ex);
				throw;
			}
		}

		/// <summary>
		/// Stops the FeatureListenerBot, this will stop it from processing frames and features.
		/// </summary>
		public void StopListening()
		{
			FunctionLogger.Log(LOG, "FeatureListenerBot.StopListening");
			// Only the subscription is stopped; the assigned handlers and the cache object stay in
			// place on this bot.
			Subscriber.StopSubscription();
		}

		#endregion
	}
}
