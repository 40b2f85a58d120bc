/*
 * Publishes file status events to the broker through a PublishingAgent it takes over. The
 * constructor installs its own JSON serializer on the publisher and its own connect and disconnect
 * callbacks on the publisher's connection; those callbacks log the broker endpoint and relay to
 * the optional OnConnectHandler and OnDisconnectHandler observers. StartSending and StopSending
 * delegate to the publisher, and SendFileStatus queues an event in the publisher's outbox, where
 * OnSerialization turns it into bytes.
 */
using System;
using log4net;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using RabbitMQ.Client;
using System.Text;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class FileStatusSenderBot
    {
        private PublishingAgent publisher;
        public delegate void OnConnectDelegate(FileStatusSenderBot sender);
        public delegate void OnDisconnectDelegate(FileStatusSenderBot sender);

        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger("FileStatusSenderBot");
        
        public FileStatusSenderBot(PublishingAgent publisher)
        {
            FunctionLogger.Log(LOG, "FileStatusSenderBot.ctor", new object[] { publisher });

            this.publisher = publisher;
            // These are plain assignments, so any serialization or connection callbacks already
            // set on this publisher or its connection are replaced; outside observers should
            // attach through OnConnectHandler and OnDisconnectHandler instead.
            this.publisher.SerializationHandler = new PublishingAgent.OnSerializationDelegate(OnSerialization);
            this.publisher.AutoConnection.ConnectHandler = new AutoConnection.ConnectedDelegate(OnConnect);
            this.publisher.AutoConnection.DisconnectHandler = new AutoConnection.DisconnectedDelegate(OnDisconnect);
        }

        public PublishingAgent Publisher
        {
            get { return publisher; }
        }

        public OnConnectDelegate OnConnectHandler
        {
            get;
            set;
        }

        public OnDisconnectDelegate OnDisconnectHandler
        {
            get;
            set;
        }

        // Called every time a message is about to be published
        private byte[] OnSerialization(Frame frame)
        {
            // The wire format is UTF-8 encoded JSON, so consumers must decode with the same
            // encoding.
            var json = FrameHelper.ToJSON(frame);
            return Encoding.UTF8.GetBytes(json);
        }

        private void OnConnect(AutoConnection sender)
        {
            // The log line names the user but carries no password.
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);

            // Invoke observers on connect (replicate)
            if (OnConnectHandler != null)
                this.OnConnectHandler.Invoke(this);
        }

        private void OnDisconnect(AutoConnection sender)
        {
            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);

            // Invoke the observers on disconnect (replicate)
            if (OnDisconnectHandler != null)
                this.OnDisconnectHandler.Invoke(this);
        }

        /// <summary>
        /// Connect to the broker and spawn message publishing thread
        /// </summary>
        public void StartSending()
        {
            FunctionLogger.Log(LOG, "FileStatusSenderBot.StartSending", new object[] {});

            try
            {
                // Failures are logged and rethrown with a bare throw, which keeps the original
                // stack trace, so callers still see the exception.
                publisher.StartPublishing();
            }
            catch (Exception err)
            {
                LOG.Error("An unhandled exception occurred while starting the FileStatusSenderBot", err);
                throw;
            }
        }

        /// <summary>
        /// Disconnect from the broker and stop the message publishing thread
        /// </summary>
        public void StopSending()
        {
            FunctionLogger.Log(LOG, "FileStatusSenderBot.StopSending", new object[] {});

            try
            {
                publisher.StopPublishing();
            }
            catch (Exception err)
            {
                LOG.Error("An unhandled exception occurred while stopping the FileStatusSenderBot", err);
                throw;
            }
        }

        public void SendFileStatus(FrameEvent eventStatus)
        {
            FunctionLogger.Log(LOG, "FileStatusSenderBot.SendFileStatus", new object[] { eventStatus });

            // Only hands the event to the publisher's outbox; nothing here waits for delivery or
            // checks that StartSending has run.
            publisher.AddToOutbox(eventStatus);
        }
    }
}
