/*
 * Builds a PowerSenderBot connected to the traffic-control broker. The host, port, virtual host,
 * attempt limit and reconnect delay come from the bot config, and the device ID and password come
 * from the caller. An auto-connection is created first and given the caller's handler for running
 * out of attempts. A PublishingAgent on the configured exchange and key wraps that connection. The
 * bot built last wires its own callbacks onto the agent. This factory logs under the same logger
 * name as the bot.
 */
using log4net;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Agents;


namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class PowerSenderBotFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("PowerSenderBot");

        public static PowerSenderBot Create(PowerSenderBotConfig botConfig,
                                            PowerSenderBot.OnPowerOffFrameSentDelegate powerOffFrameSentHandler,
                                            string deviceID, 
                                            string trafficControlBrokerPassword,
                                            AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // A fixed mask takes the password's place in the logged arguments.
            FunctionLogger.Log(LOG, "PowerSenderBotFactory.Create", botConfig, powerOffFrameSentHandler, deviceID, "********", maxConnectionAttemptsReachedHandler);

            // Reading the config properties here means a missing or non-numeric traffic-control
            // key fails Create before any connection object exists.
            var autoConnection = ConnectionHelpers.CreateAutoConnection(botConfig.TrafficControlBrokerHostName,
                                                                        deviceID,
                                                                        trafficControlBrokerPassword,
                                                                        botConfig.TrafficControlBrokerPort,
                                                                        botConfig.TrafficControlBrokerVirtualHost,
                                                                        botConfig.TrafficControlMaxConnectionAttempts,
                                                                        botConfig.TrafficControlReconnectDelay);
            // The handler is attached before the agent and bot exist, so it is in place before any
            // publishing starts.
            autoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;

            // The device ID is passed to both the connection and the agent.
            var publishingAgent = new PublishingAgent(autoConnection,
                                                      botConfig.TrafficControlExchange,
                                                      deviceID,
                                                      LOG,
                                                      botConfig.TrafficControlKey);

            // The bot's constructor attaches its serialization, frame-sent and connection
            // callbacks to this agent.
            return new PowerSenderBot(botConfig, publishingAgent, powerOffFrameSentHandler);
        }
    }
}
