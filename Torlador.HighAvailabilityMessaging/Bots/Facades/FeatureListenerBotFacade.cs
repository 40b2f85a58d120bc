using log4net;
using Torlador.HighAvailabilityMessaging.Bots;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Settings;


namespace Torlador.HighAvailabilityMessaging.Bots.Facades
{
    /// <summary>
    /// The FeatureListenerBotFacade. Provides an interface for the caller to receive features from one or more 
    /// inboxes within the traffic control broker.
    /// </summary>
    public class FeatureListenerBotFacade
    {
        private static volatile FeatureListenerBotFacade instance;
        private static object syncRoot = new object();

        // The LogContext
        private static readonly ILog LOG = LogManager.GetLogger("FeatureListenerBotFacade");

        // The FeatureListenerBot used within this Facade.
        private FeatureListenerBot FeatureListenerBot { get; set; }

        /// <summary>
        /// The Constructor. Sets up the facade with the appropriate delegate handler for either a DFTFrameData or a DFTStatusData frame.
        /// </summary>
        /// <param name="facadeSettings">Needed properties for the interface.</param>
        protected FeatureListenerBotFacade(FeatureListenerBotFacadeSettings facadeSettings)
        {
            FunctionLogger.Log(LOG, "FeatureListenerBotFacade.ctor", facadeSettings);

            this.FeatureListenerBot = FeatureListenerBotFactory.CreateFull(
                facadeSettings.FeatureListenerBotConfig,
                facadeSettings.BrokerUsername,
                facadeSettings.OnDFTFrameFeatureReceivedHandler,
                null,
                null,
                facadeSettings.OnWebPageFrameFeatureReceivedHandler,
                null,
                null,
                facadeSettings.OnDFTStatusFrameFeatureReceivedHandler,
                null,
                null,
                facadeSettings.BrokerPassword,
                facadeSettings.OnMaxConnectionAttemptsReachedHandler
            );
        }

        /// <summary>
        /// Instance creator for this singleton class.
        /// </summary>
        /// <param name="facadeSettings">Settings needed to build the FeatureListenerBot.</param>
        /// <returns>The singleton instance.</returns>
        public static FeatureListenerBotFacade GetInstance(FeatureListenerBotFacadeSettings facadeSettings)
        {
            FunctionLogger.Log(LOG, "FeatureListenerBotFacade.GetInstance", facadeSettings);

            if (instance == null)
            {

                lock (syncRoot)
                {

                    if (instance == null)
                    {
                        instance = new FeatureListenerBotFacade(facadeSettings);
						instance.FeatureListenerBot.StartListening();
                    }

                }

            }
            return instance;
        }

        /// <summary>
        /// Initializes the listener.
        /// </summary>
        public void Init()
        {
            FunctionLogger.Log(LOG, "FeatureListenerBotFacade.Init");
        }

        /// <summary>
        /// Stops the listener.
        /// </summary>
        public void Stop()
        {
            FunctionLogger.Log(LOG, "FeatureListenerBotFacade.Stop");

			this.FeatureListenerBot.StopListening();
        }
    }
}
