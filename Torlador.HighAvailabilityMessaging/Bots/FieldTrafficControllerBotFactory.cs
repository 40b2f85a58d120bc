/*
 * Builds a FieldTrafficControllerBot from one config object by wiring up its messaging
 * dependencies. Traffic-control subscribing and publishing each get their own AutoConnection to
 * the traffic-control broker. Power monitoring publishes through a third AutoConnection to the
 * primary broker. Two plain ConnectionFactory objects, one per broker, are handed over for the
 * bot's own use. Every AutoConnection shares the single caller-supplied handler for exhausted
 * connection attempts, and both brokers are reached with the same broker username and password.
 */
using System;
using log4net;
using RabbitMQ.Client;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.FieldTrafficController;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public static class FieldTrafficControllerBotFactory
    {
        private static readonly ILog LOG = LogManager.GetLogger("FieldTrafficControllerBot");

        /// <summary>
        /// Creates a FieldTrafficControllerBot.
        /// </summary>
        public static FieldTrafficControllerBot Create(FieldTrafficControllerBotConfig botConfig, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
        {
            // Records the call and its arguments, including the whole config object, through the
            // shared function logger before any connection object is built.
            FunctionLogger.Log(LOG, "FieldTrafficControllerBotFactory.Create", new Object[] { botConfig, maxConnectionAttemptsReachedHandler });

            //Sets up the traffic control subscription objects
            AutoConnection trafficControlSubscriptionAutoConnection = ConnectionHelpers.CreateAutoConnection(botConfig.TrafficControlBrokerHostName, botConfig.BrokerUsername, botConfig.BrokerPassword, botConfig.TrafficControlBrokerPort, botConfig.TrafficControlBrokerVirtualHost, botConfig.TrafficControlMaxConnectionAttempts, botConfig.TrafficControlReconnectDelay);
            // The same handler instance is assigned to all three AutoConnections, so the caller
            // cannot tell from the handler alone which connection ran out of attempts.
            trafficControlSubscriptionAutoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
            // The subscription agent consumes TrafficControlQueue over its own connection, kept
            // apart from the publishing connection below even though both use identical settings.
            SubscriptionAgent trafficControlSubscriptionAgent = new SubscriptionAgent(trafficControlSubscriptionAutoConnection, botConfig.TrafficControlQueue);

            //Sets up the traffic control publishing objects
            AutoConnection trafficControlPublishingAutoConnection = ConnectionHelpers.CreateAutoConnection(botConfig.TrafficControlBrokerHostName, botConfig.BrokerUsername, botConfig.BrokerPassword, botConfig.TrafficControlBrokerPort, botConfig.TrafficControlBrokerVirtualHost, botConfig.TrafficControlMaxConnectionAttempts, botConfig.TrafficControlReconnectDelay);
            trafficControlPublishingAutoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
            // The publisher targets TrafficControlExchange and is also given TrafficControlQueue,
            // the same queue the subscription agent above consumes.
            PublishingAgent trafficControlPublishingAgent = new PublishingAgent(trafficControlPublishingAutoConnection, botConfig.TrafficControlExchange, botConfig.TrafficControlQueue);

            //Sets up the traffic control publishing connection factory object for use by the bot
            ConnectionFactory trafficControlConnectionFactory = ConnectionHelpers.CreateConnectionFactory(botConfig.TrafficControlBrokerHostName, botConfig.BrokerUsername, botConfig.BrokerPassword, botConfig.TrafficControlBrokerPort, botConfig.TrafficControlBrokerVirtualHost);

            //Sets up the power monitoring publishing objects specific to the field traffic controller bot
            AutoConnection powerMonitoringAutoConnection = ConnectionHelpers.CreateAutoConnection(botConfig.PrimaryBrokerHostName, botConfig.BrokerUsername, botConfig.BrokerPassword, botConfig.PrimaryBrokerPort, botConfig.PrimaryBrokerVirtualHost, botConfig.PrimaryMaxConnectionAttempts, botConfig.PrimaryReconnectDelay);
            powerMonitoringAutoConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
            // Unlike the traffic-control agents, this one also receives the factory's logger and
            // the PowerMonitoringTopic from the config, while still being given
            // TrafficControlQueue as its queue argument.
            PublishingAgent powerMonitoringAgent = new PublishingAgent(powerMonitoringAutoConnection, botConfig.PowerMonitoringExchange, botConfig.TrafficControlQueue, LOG, botConfig.PowerMonitoringTopic);

            //Sets up the feature connection factory for the primary broker, on which the bot sets up each feature's exchange and queues
            ConnectionFactory featureConnectionFactory = ConnectionHelpers.CreateConnectionFactory(botConfig.PrimaryBrokerHostName, botConfig.BrokerUsername, botConfig.BrokerPassword, botConfig.PrimaryBrokerPort, botConfig.PrimaryBrokerVirtualHost);

            // The factory keeps no reference to anything it built, so the returned bot is the only
            // holder of these agents and factories.
            return new FieldTrafficControllerBot(botConfig, trafficControlSubscriptionAgent, trafficControlPublishingAgent, trafficControlConnectionFactory, powerMonitoringAgent, featureConnectionFactory);
        }
    }
}
