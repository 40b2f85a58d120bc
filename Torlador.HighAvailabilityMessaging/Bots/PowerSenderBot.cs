/*
 * Publishes power-on and power-off events through a PublishingAgent. The constructor points the
 * agent's serialization, frame-sent, connect and disconnect callbacks at this bot's private
 * methods; these are assignments, so they replace any handlers already set on that agent. The send
 * methods only queue a frame in the agent's outbox; StartSendingPowerState and
 * StopSendingPowerState start and stop the publishing. When the agent reports a sent frame, only
 * power-off events go on to OnPowerOffFrameSentHandler, while connect and disconnect are logged
 * and forwarded to optional handlers.
 */
using System;
using System.Linq;
using System.Text;


using log4net;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class PowerSenderBot
    {
        private static readonly ILog LOG = LogManager.GetLogger("PowerSenderBot");


        public PowerSenderBot(PowerSenderBotConfig config, PublishingAgent publisher, OnPowerOffFrameSentDelegate powerOffFrameSentHandler)
        {
            FunctionLogger.Log(LOG, "PowerSenderBot.ctor", config, publisher);

            SetRequiredMembers(config, publisher, powerOffFrameSentHandler);
        }

        private PowerSenderBotConfig BotConfig { get; set; }

        private PublishingAgent Publisher { get; set; }
        /// <summary>
        /// Receives the bot, the power-off frame and the route it was sent on, once the agent
        /// reports the frame sent.
        /// </summary>
        public OnPowerOffFrameSentDelegate OnPowerOffFrameSentHandler { get; set; }

        public delegate void OnPowerOffFrameSentDelegate(PowerSenderBot caller, FrameEventPowerOff powerOffFrame, string replyTo);
        public delegate void OnConnectDelegate(PowerSenderBot sender);
        public OnConnectDelegate OnConnectHandler { get; set; }
        public delegate void OnDisconnectDelegate(PowerSenderBot sender);
        public OnDisconnectDelegate OnDisconnectHandler { get; set; }


        /// <summary>
        /// The agent calls this for every frame it sends. Frames that are not events, and events
        /// other than PowerOff, end here; for example a power-on frame passes the first check and
        /// returns at the second.
        /// </summary>
        private void OnFrameSent(Frame frame, string route)
        {
            if (frame.Type != FrameType.Event)
            {
                return;
            }

            // The type checks above are done on the Type and EventType fields, and these as-casts
            // rely on those fields matching the runtime class.
            FrameEvent frameEvent = frame as FrameEvent;
            if (frameEvent.EventType != EventType.PowerOff)
            {
                return;
            }

            FrameEventPowerOff powerOffFrame = frameEvent as FrameEventPowerOff;
            
            OnPowerOffFrameSentHandler(this, powerOffFrame, route);
        }

        /// <summary>
        /// Frames go on the wire as JSON text encoded as UTF-8 bytes.
        /// </summary>
        private byte[] OnSerialization(Frame frame)
        {
            string json = FrameHelper.ToJSON(frame);
            return Encoding.UTF8.GetBytes(json);
        }

        private void OnConnect(AutoConnection sender)
        {
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
            
            // The connect and disconnect handlers are optional and skipped when unset.
            if (OnConnectHandler != null)
            {
                OnConnectHandler(this);
            }
        }

        private void OnDisconnect(AutoConnection sender)
        {

            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
            if (OnDisconnectHandler != null)
            {
                OnDisconnectHandler(this);
            }
        }

        /// <summary>
        /// The publisher must be non-null, because its handlers are set straight away.
        /// </summary>
        private void SetRequiredMembers(PowerSenderBotConfig botConfig, PublishingAgent publisher, OnPowerOffFrameSentDelegate powerOffFrameSentHandler)
        {
            BotConfig = botConfig;
            Publisher = publisher;
            Publisher.SerializationHandler = OnSerialization;
            Publisher.FrameSentHandler = OnFrameSent;

            Publisher.AutoConnection.ConnectHandler = OnConnect;
            Publisher.AutoConnection.DisconnectHandler = OnDisconnect;

            OnPowerOffFrameSentHandler = powerOffFrameSentHandler;
        }

        public void StartSendingPowerState()
        {
            FunctionLogger.Log(LOG, "PowerSenderBot.StartSendingPowerState");

            // The failure is logged and then rethrown, so the caller still sees it.
            try
            {
                Publisher.StartPublishing();
            }
            catch (Exception exception)
            {
                LOG.Error("An unhandled exception occurred while starting the PowerSenderBot", exception);
                throw;
            }
        }

        public void StopSendingPowerState()
        {
            FunctionLogger.Log(LOG, "PowerSenderBot.StopSendingPowerState");

            try
            {
                Publisher.StopPublishing();
            }
            catch (Exception exception)
            {
                LOG.Error("An unhandled exception occurred while stopping the PowerSenderBot", exception);
                throw;
            }
        }

        /// <summary>
        /// The frame is only queued here; it is sent once publishing has started.
        /// </summary>
        public void SendEventPowerOn()
        {
            FunctionLogger.Log(LOG, "PowerSenderBot.SendEventPowerOn");

            var powerOnFrame = new FrameEventPowerOn();
            Publisher.AddToOutbox(powerOnFrame);
        }

        public void SendEventPowerOff()
        {
            FunctionLogger.Log(LOG, "PowerSenderBot.SendEventPowerOff");

            // Once this frame is sent, OnFrameSent passes it to OnPowerOffFrameSentHandler.
            var powerOffFrame = new FrameEventPowerOff();
            Publisher.AddToOutbox(powerOffFrame);
        }
    }
}
