/*
 * Publishes polygon data frames to a message broker and reports each one back to the caller once
 * the publishing agent reports it sent. The constructor attaches the bot's serialization and sent
 * callbacks to the given PublishingAgent, and its connect and disconnect callbacks to the agent's
 * AutoConnection. SendPolygon only builds a FramePolygonData and places it in the agent's outbox.
 * The agent is given OnSerialization, which turns a frame into UTF-8 JSON bytes, and
 * OnPolygonFrameSent forwards sent polygon frames to PolygonSentHandler. StartSendingPolygons and
 * StopSendingPolygons start and stop the agent.
 */
using System;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Exceptions;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;


namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class PolygonSenderBot
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("PolygonSenderBot");

        public delegate void OnPolygonSentDelegate(PolygonSenderBot caller, FramePolygonData framepolygon, string route);



        #region Constructors

        /// <summary>
        /// A null polygonPublisher fails with a NullReferenceException in SetRequiredMembers; a
        /// null polygonSentHandler is allowed and turns off the sent notification.
        /// </summary>
        public PolygonSenderBot(PolygonBotConfig botConfig,
            OnPolygonSentDelegate polygonSentHandler,
            PublishingAgent polygonPublisher,
            string polygonRoutingKey)
        {
            FunctionLogger.Log(LOG, "PolygonSenderBot.ctor", polygonPublisher, polygonSentHandler, polygonPublisher, polygonRoutingKey);
            SetRequiredMembers(botConfig, polygonSentHandler, polygonPublisher, polygonRoutingKey);
        }

        #endregion

        #region Private Properties

        private PolygonBotConfig BotConfig { get; set; }

        private PublishingAgent PolygonPublisher { get; set; }

        private string PolygonRoutingKey { get; set; }

        #endregion

        #region Public Properties
        /// <summary>
        /// Public setters let handlers be swapped after construction; each callback reads its
        /// property at the moment it fires.
        /// </summary>
        public OnPolygonSentDelegate PolygonSentHandler { get; set; }

        public OnConnectDelegate OnConnectHandler { get; set; }

        public OnDisconnectDelegate OnDisconnectHandler { get; set; }

        #endregion

        #region Private Methods

        private void SetRequiredMembers(PolygonBotConfig botConfig, OnPolygonSentDelegate polygonSentHandler, PublishingAgent polygonPublisher, string polygonRoutingKey)
        {
            this.BotConfig = botConfig;
            this.PolygonPublisher = polygonPublisher;
            // These are plain assignments, so any handlers the agent held before are replaced and
            // one agent serves only the last bot wired to it.
            this.PolygonPublisher.FrameSentHandler = OnPolygonFrameSent;
            this.PolygonPublisher.SerializationHandler = OnSerialization;

            this.PolygonPublisher.AutoConnection.ConnectHandler = OnConnect;
            this.PolygonPublisher.AutoConnection.DisconnectHandler = OnDisconnect;

            this.PolygonSentHandler = polygonSentHandler;
            this.PolygonRoutingKey = polygonRoutingKey;
        }

        /// <summary>
        /// Frames of any type other than PolygonData are ignored here, so only polygon sends reach
        /// PolygonSentHandler, along with the route the agent reports.
        /// </summary>
        private void OnPolygonFrameSent(Frame frame, string route)
        {
            if(frame.Type == FrameType.PolygonData)
            {
                FramePolygonData framePolygondata = frame as FramePolygonData;
                if (PolygonSentHandler != null)
                {
                    PolygonSentHandler(this, framePolygondata, route);
                }
            }            
        }

        private byte[] OnSerialization(Frame frame)
        {
            string jsonString = FrameHelper.ToJSON(frame);
            return System.Text.Encoding.UTF8.GetBytes(jsonString);
        }

        /// <summary>
        /// Logs host, virtual host and user name before calling the optional OnConnectHandler;
        /// OnDisconnect does the same for disconnects.
        /// </summary>
        private void OnConnect(AutoConnection sender)
        {
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]",
                            sender.ConnectionFactory.HostName,
                            sender.ConnectionFactory.VirtualHost,
                            sender.ConnectionFactory.UserName);
            if (OnConnectHandler != null)
                OnConnectHandler(this);
        }

        private void OnDisconnect(AutoConnection sender)
        {
            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]",
                            sender.ConnectionFactory.HostName,
                            sender.ConnectionFactory.VirtualHost,
                            sender.ConnectionFactory.UserName);
            if (OnDisconnectHandler != null)
                OnDisconnectHandler(this);
        }
        #endregion


        #region Public Methods
        public delegate void OnConnectDelegate(PolygonSenderBot sender);

        public delegate void OnDisconnectDelegate(PolygonSenderBot sender);

        /// <summary>
        /// Failures are logged and rethrown with throw;, keeping the original stack trace;
        /// StopSendingPolygons follows the same pattern.
        /// </summary>
        public void StartSendingPolygons()
        {
            FunctionLogger.Log(LOG, "PolygonSenderBot.StartSendingPolygons");
            try
            {
                PolygonPublisher.StartPublishing();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while starting the PolygonSenderBot", e);
                throw;
            }
        }

        public void StopSendingPolygons()
        {
            FunctionLogger.Log(LOG, "PolygonSenderBot.StopSendingPolygons");
            try
            {
                PolygonPublisher.StopPublishing();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while stopping the PolygonSenderBot", e);
                throw;
            }
        }


        /// <summary>
        /// All arguments go unchanged, in the same order, into a new FramePolygonData, which is
        /// queued with AddToOutbox; the sent notification comes later through OnPolygonFrameSent,
        /// and nothing is validated here.
        /// </summary>
        public void SendPolygon(GPSPoint vertices0, GPSPoint vertices1, GPSPoint vertices2, GPSPoint vertices3, GPSPoint referencePoint, float actualRate, float targetRate, float cog, float sog, float altitude, Int32 productNumber, Int32 polygonID)
        {
            FunctionLogger.Log(LOG, "PolygonSenderBot.SendPolygon");

            FramePolygonData polygonFrame = new FramePolygonData(vertices0, vertices1, vertices2, vertices3, referencePoint, actualRate, targetRate, cog, sog, altitude, productNumber, polygonID);
            PolygonPublisher.AddToOutbox(polygonFrame);
        }

        


        #endregion
    }
}
