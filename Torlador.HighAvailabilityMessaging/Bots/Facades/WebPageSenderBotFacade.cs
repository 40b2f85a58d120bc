/*
 * Wraps a single WebPageSenderBot in a process-wide facade. GetInstance builds the facade once
 * under double-checked locking, starts its bot and only then publishes the instance; every later
 * call returns that same object. The send methods append "-WebPage" to the destination before
 * passing the frame to the bot. Stop stops the bot but leaves the instance in place, so a later
 * GetInstance returns the stopped facade.
 */
using System;

using log4net;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Settings;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades
{
    public class WebPageSenderBotFacade
    {
        private static readonly ILog LOG = LogManager.GetLogger("WebPageSenderBotFacade");
        /// <summary>
        /// Declared volatile so that the unlocked first check in GetInstance sees a reference
        /// written by another thread.
        /// </summary>
        private static volatile WebPageSenderBotFacade instance;
        private static object syncRoot = new Object();

        private WebPageSenderBot WebPageSenderBot { get; set; }

        protected WebPageSenderBotFacade(WebPageSenderBotFacadeSettings facadeSettings)
        {
            FunctionLogger.Log(LOG, "WebPageSenderBotFacade.ctor", facadeSettings);

            WebPageSenderBot = WebPageSenderBotFactory.Create(facadeSettings.WebPageBotConfig,
                                                      facadeSettings.FrameFeature,
                                                      facadeSettings.OnWebPageSentHandler,
                                                      facadeSettings.BrokerUsername,
                                                      facadeSettings.BrokerPassword,
                                                      facadeSettings.OnMaxConnectionAttemptsReachedHandler);
        }

        /// <summary>
        /// The settings are used only by the call that creates the instance; later calls ignore
        /// them. If the constructor or Start throws, instance stays null and the next call tries
        /// again.
        /// </summary>
        public static WebPageSenderBotFacade GetInstance(WebPageSenderBotFacadeSettings facadeSettings)
        {
            FunctionLogger.Log(LOG, "WebPageSenderBotFacade.GetInstance", facadeSettings);

            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        // Published only once its bot has started, so that no caller gets an unstarted facade.
                        WebPageSenderBotFacade facade = new WebPageSenderBotFacade(facadeSettings);
                        facade.WebPageSenderBot.Start();
                        instance = facade;
                    }
                }
            }

            return instance;
        }

        public void SendWebURL(string url, URLPriority priority, string destination)
        {
            FunctionLogger.Log(LOG, "WebPageSenderBotFacade.SendWebURL", url, priority, destination);

            // The suffix is added to whatever the caller passes, so "site1" becomes
            // "site1-WebPage".
            destination += "-WebPage";
            // A new frame is built from the URL and priority, unlike the other overload, which
            // sends the caller's frame as is.
            var frame = new FrameEventWebPage(url, priority);

            WebPageSenderBot.SendWebPage(frame, destination);
        }

        /// <summary>
        /// Sends a frame the caller already built, with the same "-WebPage" suffix on the
        /// destination.
        /// </summary>
        public void SendWebURL(FrameEventWebPage webPage, string destination)
        {
            FunctionLogger.Log(LOG, "WebPageSenderBotFacade.SendWebURL", webPage, destination);

            destination += "-WebPage";

            WebPageSenderBot.SendWebPage(webPage, destination);
        }

        /// <summary>
        /// The singleton reference is not cleared, so the facade cannot be rebuilt through
        /// GetInstance after this call.
        /// </summary>
        public void Stop()
        {
            FunctionLogger.Log(LOG, "WebPageSenderBotFacade.Stop");

            WebPageSenderBot.Stop();
        }
    }
}
