/*
 * Keeps one process-wide PowerSenderBot behind a lazily built singleton. The first GetInstance
 * call builds the bot from its settings through PowerSenderBotFactory and starts its power-state
 * sending, and the returned facade then forwards stop and power on/off events to that bot, logging
 * each call.
 */
using System;
using log4net;
using Torlador.HighAvailabilityMessaging.Bots.Config;

namespace Torlador.HighAvailabilityMessaging.Bots.Facades
{
    /// <summary>
    /// Sender bot Facade which allows bundled actions in simple function calls
    /// </summary>
    public class PowerSenderBotFacade
    {
        private static readonly ILog LOG = LogManager.GetLogger("PowerSenderBotFacade");

        private static volatile PowerSenderBotFacade instance;
        private static object syncRoot = new Object();

        private PowerSenderBot PowerSenderBot { get; set; }

        /// <summary>
        /// Protected, so outside subclasses the only way to get an instance is GetInstance.
        /// </summary>
        protected PowerSenderBotFacade(Settings.PowerSenderBotFacadeSettings facadeSettings)
        {
            FunctionLogger.Log(LOG, "PowerSenderBotFacade.ctor", new object[] { facadeSettings });

            PowerSenderBot = PowerSenderBotFactory.Create(facadeSettings.PowerSenderBotConfig, facadeSettings.OnPowerOffSentHandler, facadeSettings.BrokerUsername, facadeSettings.BrokerPassword, facadeSettings.OnMaxConnectionAttemptsReachedHandler);
        }

        /// <summary>
        /// Initializes a PowerSenderBotFacade using the supplied facade settings and starts sending power state
        /// </summary>
        public static PowerSenderBotFacade GetInstance(Settings.PowerSenderBotFacadeSettings facadeSettings)
        {
            FunctionLogger.Log(LOG, "PowerSenderBotFacade.GetInstance", new object[] { facadeSettings });

            // Double-checked locking: the unlocked test skips the lock once built, and the second
            // test inside the lock stops two racing callers from both constructing; volatile makes
            // the assigned reference visible to other threads. Settings passed after the first
            // successful call are ignored.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new PowerSenderBotFacade(facadeSettings);
                        instance.PowerSenderBot.StartSendingPowerState();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Stops sending everything
        /// </summary>
        public void Stop()
        {
            FunctionLogger.Log(LOG, "PowerSenderBotFacade.Stop", new object[] {});

            // Stop does not clear the singleton, so a later GetInstance returns this same stopped
            // facade without calling StartSendingPowerState again.
            this.PowerSenderBot.StopSendingPowerState();
        }

        /// <summary>
        ///  Send an event power on frame to the broker
        /// </summary>
        public void SendPowerOn()
        {
            FunctionLogger.Log(LOG, "PowerSenderBotFacade.SendPowerOn", new object[] {});

            this.PowerSenderBot.SendEventPowerOn();
        }

        public void SendPowerOff()
        {
            FunctionLogger.Log(LOG, "PowerSenderBotFacade.SendPowerOff", new object[] {});

            this.PowerSenderBot.SendEventPowerOff();
        }
    }
}
