/*
 * Builds the settings bundle for a web page sender bot facade. The factory loads the settings
 * dictionary once through ConfigParser.LoadConfig and gives that same dictionary to a
 * WebPageBotConfig and a WebPageSenderBotFacadeConfig. It reads the broker credentials during
 * Create, so a missing BrokerUsername or BrokerPassword key fails there. The settings class is a
 * mutable holder for the config, the frame feature, the credentials and the two callbacks.
 */
using log4net;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades.Settings
{
    public static class WebPageSenderBotFacadeSettingsFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("WebPageSenderBotFacadeSettingsFactory");
        
        public static WebPageSenderBotFacadeSettings Create(FrameFeature frameFeature, WebPageSenderBot.OnWebPageSentDelegate webPageSentHandler, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "WebPageSenderBotFacadeSettingsFactory.Create", frameFeature, webPageSentHandler, maxConnectionAttemptsReachedHandler);

            var configDictionary = Utilities.ConfigParser.LoadConfig();

            var webPageBotConfig = new WebPageBotConfig(configDictionary);
			var webPageBotFacadeConfig = new Configs.WebPageSenderBotFacadeConfig(configDictionary);

			// BrokerUsername is read before BrokerPassword, so when both keys are missing the
			// ConfigKeyNotFound names BrokerUsername.
			return new WebPageSenderBotFacadeSettings(webPageBotConfig, frameFeature, webPageBotFacadeConfig.BrokerUsername, webPageBotFacadeConfig.BrokerPassword, webPageSentHandler, maxConnectionAttemptsReachedHandler);
        }
    }

	public class WebPageSenderBotFacadeSettings
	{
        private static readonly ILog LOG = LogManager.GetLogger("WebPageSenderBotFacadeSettings");
        
        /// <summary>
        /// The deviceId argument becomes BrokerUsername, and the password is not among the logged
        /// arguments.
        /// </summary>
        public WebPageSenderBotFacadeSettings(WebPageBotConfig botConfig, FrameFeature frameFeature, string deviceId, string password, WebPageSenderBot.OnWebPageSentDelegate webPageSentHandler, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            FunctionLogger.Log(LOG, "WebPageSenderBotFacadeSettings.ctor", frameFeature, deviceId, webPageSentHandler, maxConnectionAttemptsReachedHandler);

			WebPageBotConfig = botConfig;
			FrameFeature = frameFeature;
			BrokerUsername = deviceId;
			BrokerPassword = password;
			OnWebPageSentHandler = webPageSentHandler;
			OnMaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
        }

		/// <summary>
		/// Every property has a public setter, so a caller can replace the handlers or credentials
		/// after construction.
		/// </summary>
		public WebPageBotConfig WebPageBotConfig
		{
			get;
			set;
		}

		public FrameFeature FrameFeature
		{
			get;
			set;
		}

		public string BrokerUsername
		{
			get;
			set;
		}

		public string BrokerPassword
		{
			get;
			set;
		}

		public WebPageSenderBot.OnWebPageSentDelegate OnWebPageSentHandler
		{
			get;
			set;
		}

		public AutoConnection.MaxConnectionAttemptsReachedDelegate OnMaxConnectionAttemptsReachedHandler
		{
			get;
			set;
		}
	}
}
