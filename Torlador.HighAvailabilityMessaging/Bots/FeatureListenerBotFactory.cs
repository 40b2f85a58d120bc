using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using log4net;

namespace Torlador.HighAvailabilityMessaging.Bots
{
	/// <summary>
	/// This is a static helper class for creating the FeatureListenerBot.
	/// 
	/// Example:
	/// 	FeatureListenerBot listener = FeatureListenerBotFactory.CreateFull();
	///		listener.StartListening();
	/// </summary>
	public static class FeatureListenerBotFactory
	{
		private static readonly ILog LOG = LogManager.GetLogger("FeatureListenerBot");

		/// <summary>
		/// Creates an empty feature bot, perfect for extending if you want to create your own FeatureListenerBot.
		/// </summary>
		/// <returns>A blank class. It has nothing hooked up.</returns>
		public static FeatureListenerBot CreateBlank(FeatureListenerBotConfig botConfig, string deviceId, string trafficControlBrokerPassword, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "FeatureListenerBotFactory.CreateBlank", botConfig, deviceId, "********", maxConnectionAttemptsReachedHandler);
			AutoConnection trafficControlConnection = ConnectionHelpers.CreateAutoConnection(
				botConfig.TrafficControlBrokerHostName,
				deviceId,
				trafficControlBrokerPassword,
				botConfig.TrafficControlBrokerPort,
				botConfig.TrafficControlBrokerVirtualHost,
				botConfig.TrafficControlMaxConnectionAttempts,
				botConfig.TrafficControlReconnectDelay);
			trafficControlConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
			string peerDeviceId = deviceId + "-trafficcontrol";
			SubscriptionAgent trafficControlSubscriptionAgent = new SubscriptionAgent(trafficControlConnection, peerDeviceId);
			trafficControlSubscriptionAgent.RequestedHeartbeat = botConfig.RequestedHeartbeat;

			return new FeatureListenerBot(botConfig, trafficControlSubscriptionAgent, deviceId);
		}

		/// <summary>
		/// Creates a feature bot with only the feature frame feature handlers hooked up. The bare minimum.
		/// </summary>
		/// <param name="DFTFrameFeatureReceivedHandler">The handler to process DFT frame features</param>
		/// <param name="DFTStatusFrameFeatureReceivedHandler">The handler to process DFT Status frame features</param>
		/// <param name="JobFrameFeatureReceivedHandler">The handler to process job frame features</param>
		/// <returns>A listener class with ability to process DFT and Job features.</returns>
		public static FeatureListenerBot CreateForFieldDevice(FeatureListenerBotConfig botConfig, string deviceId,
			FeatureListenerBot.OnDFTFrameFeatureReceivedDelegate dftFrameFeatureReceivedHandler,
			FeatureListenerBot.OnWebBrowserFrameFeatureReceivedDelegate webBrowserFrameFeatureReceivedHandler,
			FeatureListenerBot.OnVNCFrameFeatureReceivedDelegate vncFrameFeatureReceivedHandler,
			FeatureListenerBot.OnWebPageFrameFeatureReceivedDelegate webPageFrameFeatureReceivedHandler,
			FeatureListenerBot.OnJobFrameFeatureReceivedDelegate jobFrameFeatureReceivedHandler,
			FeatureListenerBot.OnDFTStatusFrameFeatureReceivedDelegate dftStatusFrameFeatureReceivedHandler,
			FeatureListenerBot.OnPolygonDataFrameFeatureReceivedDelegate polygonDataFrameFeatureReceivedHandler,
			FeatureListenerBot.OnTankFrameFeatureReceivedDelegate tankFrameFeatureReceivedHandler,
			string trafficControlBrokerPassword, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "FeatureListenerBotFactory.CreateForFieldDevice", botConfig, deviceId,
				dftFrameFeatureReceivedHandler, webBrowserFrameFeatureReceivedHandler, vncFrameFeatureReceivedHandler, webPageFrameFeatureReceivedHandler,
				jobFrameFeatureReceivedHandler,	dftStatusFrameFeatureReceivedHandler, polygonDataFrameFeatureReceivedHandler, tankFrameFeatureReceivedHandler,
				"********", maxConnectionAttemptsReachedHandler);
			FeatureListenerBot listener = CreateBlank(botConfig, deviceId, trafficControlBrokerPassword, maxConnectionAttemptsReachedHandler);

			listener.DFTFrameFeatureReceived = dftFrameFeatureReceivedHandler;
			listener.WebBrowserFrameFeatureReceived = webBrowserFrameFeatureReceivedHandler;
			listener.VNCFrameFeatureReceived = vncFrameFeatureReceivedHandler;
			listener.WebPageFrameFeatureReceived = webPageFrameFeatureReceivedHandler;
			listener.JobFrameFeatureReceived = jobFrameFeatureReceivedHandler;
			listener.DFTStatusFrameFeatureReceived = dftStatusFrameFeatureReceivedHandler;
			listener.PolygonDataFrameFeatureReceived = polygonDataFrameFeatureReceivedHandler;
			listener.TankFrameFeatureReceived = tankFrameFeatureReceivedHandler;

			return listener;
		}

		/// <summary>
		/// Creates a feature bot with only the job frame feature and power monitoring frame frame handlers hooked up
		/// for the Everest Proxy.
		/// </summary>
		/// <param name="JobFrameFeatureReceivedHandler">The handler to process job frame features</param>
		/// <param name="PowerMonitoringFrameFeatureReceivedHandler">The handler to process power monitoring frame features</param>
		/// <param name="DFTStatusFrameFeatureReceivedHandler">The handler to process DFT status frame features</param>
		/// <returns>A listener class with ability to process Job, Power Monitoring,  and DFT Status features.</returns>
		public static FeatureListenerBot CreateForEverestProxy(FeatureListenerBotConfig botConfig, string deviceId,
			FeatureListenerBot.OnJobFrameFeatureReceivedDelegate jobFrameFeatureReceivedHandler,
			FeatureListenerBot.OnPowerMonitoringFrameFeatureReceivedDelegate powerMonitoringFrameFeatureReceivedHandler,
			FeatureListenerBot.OnDFTStatusFrameFeatureReceivedDelegate dftStatusFrameFeatureReceivedHandler,
			string trafficControlBrokerPassword, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "FeatureListenerBotFactory.CreateForEverestProxy", botConfig, deviceId,
				jobFrameFeatureReceivedHandler, powerMonitoringFrameFeatureReceivedHandler, dftStatusFrameFeatureReceivedHandler,
				"********", maxConnectionAttemptsReachedHandler);

			FeatureListenerBot listener = CreateBlank(botConfig, deviceId, trafficControlBrokerPassword, maxConnectionAttemptsReachedHandler);

			listener.JobFrameFeatureReceived = jobFrameFeatureReceivedHandler;
			listener.PowerMonitoringFrameFeatureReceived = powerMonitoringFrameFeatureReceivedHandler;
			listener.DFTStatusFrameFeatureReceived = dftStatusFrameFeatureReceivedHandler;

			return listener;
		}

		/// <summary>
		/// Creates a feature bot with only the dft frame feature frame handlers hooked up for the file server.
		/// </summary>
		/// <param name="DFTFrameFeatureReceivedHandler">The handler to process dft frame features</param>
		/// /// <param name="DFTStatusFrameFeatureReceivedHandler">The handler to process dft status frame features</param>
		/// <returns>A listener class with ability to process DFT and DFT Status features.</returns>
		public static FeatureListenerBot CreateForFileServer(FeatureListenerBotConfig botConfig, string deviceId,
			FeatureListenerBot.OnDFTFrameFeatureReceivedDelegate dftFrameFeatureReceivedHandler,
			FeatureListenerBot.OnDFTStatusFrameFeatureReceivedDelegate dftStatusFrameFeatureReceivedHandler,
			string trafficControlBrokerPassword, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "FeatureListenerBotFactory.CreateForFileServer", botConfig, deviceId, dftFrameFeatureReceivedHandler,
				dftStatusFrameFeatureReceivedHandler, "********", maxConnectionAttemptsReachedHandler);

			FeatureListenerBot listener = CreateBlank(botConfig, deviceId, trafficControlBrokerPassword, maxConnectionAttemptsReachedHandler);
			listener.DFTFrameFeatureReceived = dftFrameFeatureReceivedHandler;
			listener.DFTStatusFrameFeatureReceived = dftStatusFrameFeatureReceivedHandler;

			return listener;
		}

		/// <summary>
		/// Creates a feature bot with only the web page frame feature frame handlers hooked up for the API proxy.
		/// </summary>
		/// <param name="WebPageFrameFeatureReceivedHandler">The handler to process web page frame features</param>
		/// <returns>A listener class with ability to process Web Page features.</returns>
		public static FeatureListenerBot CreateForAPI(FeatureListenerBotConfig botConfig, string deviceId, 
			FeatureListenerBot.OnWebPageFrameFeatureReceivedDelegate webPageFrameFeatureReceivedHandler,
			string trafficControlBrokerPassword, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "FeatureListenerBotFactory.CreateForAPIProxy", botConfig, deviceId, webPageFrameFeatureReceivedHandler, 
				"********", maxConnectionAttemptsReachedHandler);

			FeatureListenerBot listener = CreateBlank(botConfig, deviceId, trafficControlBrokerPassword, maxConnectionAttemptsReachedHandler);

			listener.WebPageFrameFeatureReceived = webPageFrameFeatureReceivedHandler;

			return listener;
		}

		/// <summary>
		/// Creates a feature bot with everything hooked up.
		/// </summary>
		/// <param name="DFTFrameFeatureReceivedHandler">The handler to process dft frame features</param>
		/// <param name="JobFrameFeatureReceivedHandler">The handler to process job frame features</param>
		/// <param name="PowerMonitoringFrameFeatureReceivedHandler">The handler to process power monitoring frame features</param>
		/// <param name="DFTStatusFrameFeatureReceivedHandler">The handler to process DFT Status frame features</param>
		/// <returns>A listener class with ability to process all known features.</returns>
		public static FeatureListenerBot CreateFull(FeatureListenerBotConfig botConfig, string deviceId,
			FeatureListenerBot.OnDFTFrameFeatureReceivedDelegate dftFrameFeatureReceivedHandler,
			FeatureListenerBot.OnWebBrowserFrameFeatureReceivedDelegate webBrowserFrameFeatureReceivedHandler,
			FeatureListenerBot.OnVNCFrameFeatureReceivedDelegate vncFrameFeatureReceivedHandler,
			FeatureListenerBot.OnWebPageFrameFeatureReceivedDelegate webPageFrameFeatureReceivedHandler,
			FeatureListenerBot.OnJobFrameFeatureReceivedDelegate jobFrameFeatureReceivedHandler,
			FeatureListenerBot.OnPowerMonitoringFrameFeatureReceivedDelegate powerMonitoringFrameFeatureReceivedHandler,
			FeatureListenerBot.OnDFTStatusFrameFeatureReceivedDelegate dftStatusFrameFeatureReceivedHandler,
			FeatureListenerBot.OnPolygonDataFrameFeatureReceivedDelegate polygonDataFrameFeatureReceivedHandler,
			FeatureListenerBot.OnTankFrameFeatureReceivedDelegate tankFrameFeatureReceivedHandler,
			string trafficControlBrokerPassword, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "FeatureListenerBotFactory.CreateFull", botConfig, deviceId, dftFrameFeatureReceivedHandler, webBrowserFrameFeatureReceivedHandler, vncFrameFeatureReceivedHandler, 
				webPageFrameFeatureReceivedHandler, jobFrameFeatureReceivedHandler, powerMonitoringFrameFeatureReceivedHandler, dftStatusFrameFeatureReceivedHandler, 
				polygonDataFrameFeatureReceivedHandler, "********", maxConnectionAttemptsReachedHandler);

			FeatureListenerBot listener = CreateBlank(botConfig, deviceId, trafficControlBrokerPassword, maxConnectionAttemptsReachedHandler);

			listener.DFTFrameFeatureReceived = dftFrameFeatureReceivedHandler;
			listener.WebBrowserFrameFeatureReceived = webBrowserFrameFeatureReceivedHandler;
			listener.VNCFrameFeatureReceived = vncFrameFeatureReceivedHandler;
			listener.WebPageFrameFeatureReceived = webPageFrameFeatureReceivedHandler;
			listener.JobFrameFeatureReceived = jobFrameFeatureReceivedHandler;
			listener.PowerMonitoringFrameFeatureReceived = powerMonitoringFrameFeatureReceivedHandler;
			listener.DFTStatusFrameFeatureReceived = dftStatusFrameFeatureReceivedHandler;
			listener.PolygonDataFrameFeatureReceived = polygonDataFrameFeatureReceivedHandler;
			listener.TankFrameFeatureReceived = tankFrameFeatureReceivedHandler;

			return listener;
		}
	}
}
