/*
 * Publishes web page frames through a PublishingAgent. The factory builds an AutoConnection from
 * the frame feature and the config's retry settings, attaches the max-attempts callback, and
 * creates a publisher on the feature's exchange. It then passes that publisher to the bot together
 * with the feature's topic. The bot's constructor installs its own serialization and sent
 * callbacks on the publisher, so frames leave as UTF-8 JSON and each sent event frame is reported
 * to the caller's handler. Start and Stop delegate to the publisher, and SendWebPage hands pages
 * to the publisher's outbox.
 */
using log4net;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using System;
using System.Text;

namespace Torlador.HighAvailabilityMessaging.Bots
{
	public static class WebPageSenderBotFactory
	{
		private static readonly ILog LOG = LogManager.GetLogger("WebPageSenderBot");

		public static WebPageSenderBot Create(WebPageBotConfig botConfig, FrameFeature frameFeature, WebPageSenderBot.OnWebPageSentDelegate webPageSentHandler, string deviceID, 
			string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "WebPageSenderBotFactory.Create", botConfig, frameFeature, webPageSentHandler, deviceID, maxConnectionAttemptsReachedHandler);

			var autoConnection = ConnectionHelpers.CreateAutoConnection(frameFeature.Hostname, deviceID, password,
				frameFeature.Port, frameFeature.VirtualHost, botConfig.PrimaryMaxConnectionAttempts,
                botConfig.PrimaryReconnectDelay);

			autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

			// deviceID is passed to the publisher and is also used as the broker username.
			var webPagePublisher = new PublishingAgent(autoConnection, frameFeature.ExchangeName, deviceID);

			return new WebPageSenderBot(botConfig, webPageSentHandler, webPagePublisher, frameFeature.Topic);
		}
	}

	public class WebPageSenderBot
	{
		public delegate void OnWebPageSentDelegate(WebPageSenderBot caller, FrameEvent frameWebPage, string route);

		private static readonly ILog LOG = LogManager.GetLogger("WebPageSenderBot");

		public WebPageSenderBot(WebPageBotConfig botConfig, OnWebPageSentDelegate webPageSentHandler, PublishingAgent webPagePublisher, string webPageRoutingKey)
		{
			FunctionLogger.Log(LOG, "WebPageSenderBot.ctor", botConfig, webPageSentHandler, webPagePublisher, webPageRoutingKey);
			SetRequiredMembers(botConfig, webPageSentHandler, webPagePublisher, webPageRoutingKey);
		}

		private WebPageBotConfig BotConfig
		{
			get;
			set;
		}

		private PublishingAgent WebPagePublisher
		{
			get;
			set;
		}

		private string WebPageRoutingKey
		{
			get;
			set;
		}

		public OnWebPageSentDelegate WebPageSentHandler
		{
			get;
			set;
		}

		private void SetRequiredMembers(WebPageBotConfig botConfig, OnWebPageSentDelegate webPageSentHandler, PublishingAgent webPagePublisher, string webPageRoutingKey)
		{
			BotConfig = botConfig;
			WebPagePublisher = webPagePublisher;	
			// Assignment replaces any handlers already on the publisher, so a publisher shared by
			// two bots would call back only the bot built last.
			WebPagePublisher.FrameSentHandler = OnWebPageFrameSent;
			WebPagePublisher.SerializationHandler = OnSerialization;
			WebPageSentHandler = webPageSentHandler;

			WebPageRoutingKey = webPageRoutingKey;
		}

		private void OnWebPageFrameSent(Frame frame, string route)
		{
			// Frames of other types are sent without any callback.
			if (frame.Type == FrameType.Event)
			{
				// If an event frame is not a FrameEvent, the as cast yields null and the handler
				// receives null.
				var webPage = frame as FrameEvent;

				// The handler is optional; when none is set, nothing is reported.
				if (WebPageSentHandler != null)
				{
					WebPageSentHandler(this, webPage, route);
				}
			}
		}

		private byte[] OnSerialization(Frame frame)
		{
			// For example, a character such as "é" in the JSON becomes two bytes in the UTF-8
			// payload.
			var json = FrameHelper.ToJSON(frame);

			return Encoding.UTF8.GetBytes(json);
		}

		public void Start()
		{
			FunctionLogger.Log(LOG, "WebPageSenderBot.Start");

			try
			{
				WebPagePublisher.StartPublishing();
			}
			catch (Exception e)
			{
				// The exception is logged and then rethrown, so the caller still sees the failure.
				LOG.Error("An unhandled exception occurred while starting the WebPageSenderBot", e);

				throw;
			}
		}

		public void Stop()
		{
            try
            {
                FunctionLogger.Log(LOG, "WebPageSenderBot.Stop");

                WebPagePublisher.StopPublishing();
            }
			catch (Exception e)
			{
				// Errors here are only logged, so Stop does not throw from StopPublishing or from
				// the logging call.
				LOG.Error("An unhandled exception occurred while stopping the WebPageSenderBot", e);
			}
		}

		public void SendWebPage(FrameEventWebPage webPage, string destination)
		{
			FunctionLogger.Log(LOG, "WebPageSenderBot.SendWebPage");

			// The page is only handed to the publisher's outbox, and any send result is reported
			// through OnWebPageFrameSent when the publisher calls it.
			WebPagePublisher.AddToOutbox(webPage, destination);
		}
	}
}
