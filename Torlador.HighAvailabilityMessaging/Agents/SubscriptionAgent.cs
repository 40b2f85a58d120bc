/*
 * Consumes frames from one RabbitMQ queue in a background loop and hands each one to a
 * caller-supplied handler. StartSubscription sets the running flag and queues Subscribe on the
 * thread pool, which calls Utilize on the AutoConnection. ConsumeMessages is registered as that
 * connection's model callback and starts a consumer on the channel it is given. Each pass waits up
 * to five seconds for a delivery, deserializes the body into a Frame, skips frames whose reply-to
 * is this queue, calls the handler and then acknowledges the delivery. A closed channel or a
 * changed setting ends the loop with ChannelClosedException, and StopSubscription clears the flag
 * so the loop exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using log4net;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Torlador.HighAvailabilityMessaging.Agents
{
    public class SubscriptionAgent
    {
        /// <summary>
        /// Heartbeat requested from the broker, in seconds as RabbitMQ's RequestedHeartbeat takes
        /// it; applied to the connection factory at construction.
        /// </summary>
        public const ushort HEARTBEATINTERVAL = 60;

        private Queue<Frame> inbox;
        /// <summary>
        /// Volatile so the consuming thread sees the write from StopSubscription.
        /// </summary>
        private volatile bool running;
        /// <summary>
        /// Set by QueueName and the connection-setting properties when a value changes; cleared by
        /// ConsumeMessages just before it throws to reconnect.
        /// </summary>
        private bool reconnectNeeded;
        private AutoConnection autoConnection;
        private OnFrameReceivedDelegate frameReceivedHandler;
        private OnDeserializationDelegate deserializationHandler;
        private ILog log = LogManager.GetLogger("SubscriptionAgent");
        private ILog detailLog = LogManager.GetLogger("SubscriptionAgent-Detail");
        private string queueName;
        /// <summary>
        /// Extra wait in milliseconds after an empty five-second poll; zero, the default, means
        /// poll again at once.
        /// </summary>
        private int messageCheckInterval;

        public SubscriptionAgent(AutoConnection autoConnection, string queueName)
        {
            this.SetRequiredMembers(autoConnection, queueName);
        }

        public SubscriptionAgent(AutoConnection autoConnection, string queueName, ILog log)
        {
            this.SetRequiredMembers(autoConnection, queueName);
            this.log = log;
        }

        public SubscriptionAgent(AutoConnection autoConnection, string queueName, ILog log, int messageCheckInterval)
        {
            this.SetRequiredMembers(autoConnection, queueName);
            this.log = log;
            this.messageCheckInterval = messageCheckInterval;
        }

        public AutoConnection AutoConnection
        {
            get
            {
                return this.autoConnection;
            }
        }

        public OnFrameReceivedDelegate FrameReceivedHandler
        {
            get { return this.frameReceivedHandler; }
            set { this.frameReceivedHandler = value; }
        }

        public OnDeserializationDelegate DeserializationHandler
        {
            get { return this.deserializationHandler; }
            set { this.deserializationHandler = value; }
        }

        public string QueueName
        {
            get { return this.queueName; }
            // A new name takes effect only once the loop reconnects and ConsumeMessages subscribes
            // again with it.
            set
            {
                if (this.queueName != value)
                {
                    this.queueName = value;
                    this.reconnectNeeded = true;
                }
            }
        }

        public int MessageCheckInterval
        {
            get { return this.messageCheckInterval; }
            set { this.messageCheckInterval = value; }
        }

        public string HostName
        {
            get { return this.autoConnection.ConnectionFactory.HostName; }
            set
            {
                if (this.autoConnection.ConnectionFactory.HostName != value)
                {
                    this.autoConnection.ConnectionFactory.HostName = value;
                    this.reconnectNeeded = true;
                }
            }
        }

        public int Port
        {
            get { return this.autoConnection.ConnectionFactory.Port; }
            set
            {
                if (this.autoConnection.ConnectionFactory.Port != value)
                {
                    this.autoConnection.ConnectionFactory.Port = value;
                    this.reconnectNeeded = true;
                }
            }
        }

        public string UserName
        {
            get { return this.autoConnection.ConnectionFactory.UserName; }
            set
            {
                if (this.autoConnection.ConnectionFactory.UserName != value)
                {
                    this.autoConnection.ConnectionFactory.UserName = value;
                    this.reconnectNeeded = true;
                }
            }
        }

        public string Password
        {
            get { return this.autoConnection.ConnectionFactory.Password; }
            set
            {
                if (this.autoConnection.ConnectionFactory.Password != value)
                {
                    this.autoConnection.ConnectionFactory.Password = value;
                    this.reconnectNeeded = true;
                }
            }
        }

        /// <summary>
        /// Write-only; it overrides the 60 set at construction, and the factory value applies to
        /// connections opened after it is set.
        /// </summary>
        public ushort RequestedHeartbeat
        {
            set { this.autoConnection.ConnectionFactory.RequestedHeartbeat = value; }
        }

        /// <summary>
        /// Each call builds a fresh consumer on the channel it is handed, so after a reconnect the
        /// subscription is registered again on the new channel. noAck is false, so every delivery
        /// stays unacknowledged until the BasicAck below.
        /// </summary>
        private void ConsumeMessages(AutoConnection sender, IModel channel)
        {
            QueueingBasicConsumer consumer = new QueueingBasicConsumer(channel);
            channel.BasicConsume(this.queueName, false, consumer);
            while (this.running)
            {
                this.detailLog.DebugFormat("Consumer Model: {0}", consumer.Model);
                // Checked on every pass, so a dropped channel is noticed even when no messages
                // arrive.
                if (!consumer.Model.IsOpen)
                {
                    string exceptionMsg = string.Format("Lost connection to channel. [Queue Name: {0}]", this.queueName);
                    throw new ChannelClosedException(exceptionMsg);
                }
                if (this.reconnectNeeded)
                {
                    this.reconnectNeeded = false;
                    string exceptionMsg = "Reconnecting to change config values";
                    throw new ChannelClosedException(exceptionMsg);
                }
                    BasicDeliverEventArgs deliveryArgs = null;
                    object dequeuedDeliveryArgs = null;
                    // Blocks for up to 5000 ms; on timeout the out value is null.
                    consumer.Queue.Dequeue(5000, out dequeuedDeliveryArgs);
                    this.detailLog.DebugFormat("Delivery Args: {0}", deliveryArgs);
                    if (dequeuedDeliveryArgs == null)
                    {
                        if (this.messageCheckInterval > 0)
                        {
                            this.log.DebugFormat("No new messages. Waiting for predefined message check interval. [Interval: {0}]", this.messageCheckInterval);
                            // Sleeps in 1000 ms steps so a stop is seen within a second. The step
                            // count rounds up: an interval of 2500 runs at i = 0, 1000 and 2000,
                            // and waits 3000 ms.
                            for (int i = 0; this.running && i < this.messageCheckInterval; i += 1000)
                            {
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    else
                    {
                        deliveryArgs = (BasicDeliverEventArgs)dequeuedDeliveryArgs;
                        // A delivery taken after a stop is neither handled nor acknowledged, so
                        // the broker can redeliver it once the channel closes.
                        if (this.running)
                        {
                            // Frames whose reply-to names this queue are acknowledged but not
                            // handled; for example, frames published by an agent that uses this
                            // queue as its own reply-to.
                            if (deliveryArgs.BasicProperties.ReplyTo != this.queueName)
                            {
                                Frame frame = this.OnDeserialization(deliveryArgs.Body);
                                if (frame == null)
                                {
                                    this.log.ErrorFormat("Received a message that is not a frame, discarding. [Queue Name: {0}]", this.queueName);
                                }
                                else if (this.frameReceivedHandler != null)
                                {
                                    // A handler failure is logged and swallowed, so the delivery
                                    // is still acknowledged and the loop keeps running.
                                    try
                                    {
                                        this.detailLog.DebugFormat("Calling frame received handler [Handler: {0}]", this.frameReceivedHandler);
                                        this.frameReceivedHandler(channel, frame, deliveryArgs.BasicProperties.ReplyTo);
                                    }
                                    catch (Exception ex)
                                    {
                                        this.log.Error("An unhandled exception occured while receiving messages", ex);
                                    }
                                }
                                else
                                {
                                    this.log.ErrorFormat("No frame received handler defined, discarding. [Frame: {0}]", frame);
                                }
                            }
                            else
                            {
                                this.log.DebugFormat("Received frame originating from subscribed queue, ignoring. [Queue Name: {0}]", this.queueName);
                            }
                            // Acknowledges only this delivery tag. It is reached alike for handled
                            // frames, ignored frames, unreadable bodies and frames with no
                            // handler.
                            channel.BasicAck(deliveryArgs.DeliveryTag, false);
                        }
                    }
            }
            this.log.DebugFormat("No longer running, exiting subscription loop. [Queue Name: {0}]", this.queueName);
        }

        // A body that cannot be deserialized gives null, so that the message is still acknowledged and not redelivered.
        private Frame OnDeserialization(byte[] frameBytes)
        {
            try
            {
                if (this.deserializationHandler != null)
                {
                    return this.deserializationHandler(frameBytes);
                }
                else
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new FrameBinder();
                    MemoryStream ms = new MemoryStream(frameBytes);
                    return bf.Deserialize(ms) as Frame;
                }
            }
            catch (Exception ex)
            {
                this.log.Error("Could not deserialize the message body", ex);
                return null;
            }
        }

        // Binds only the frame types and the plain values they hold, so that a message body cannot name any other type.
        private class FrameBinder : SerializationBinder
        {
            /// <summary>
            /// Looks the name up first in Frame's assembly, then in the core library, and uses
            /// assemblyName only in the error text. Types from Frame's assembly pass, and so do
            /// primitives, string, Guid and DateTime: System.Int32 passes as a primitive, while
            /// System.Decimal, which is not primitive, throws, and OnDeserialization turns that
            /// into null.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = typeof(Frame).Assembly.GetType(typeName) ?? typeof(object).Assembly.GetType(typeName);
                if (type == null || (type.Assembly != typeof(Frame).Assembly && !type.IsPrimitive && type != typeof(string) && type != typeof(Guid) && type != typeof(DateTime)))
                {
                    throw new SerializationException(string.Format("Type not allowed in a frame. [Type: {0}, {1}]", typeName, assemblyName));
                }
                return type;
            }
        }

        /// <summary>
        /// Registers ConsumeMessages as the connection's model callback and sets the heartbeat,
        /// then resets the handlers and the check interval; the constructor that takes an interval
        /// overrides it afterwards.
        /// </summary>
        private void SetRequiredMembers(AutoConnection autoConnection, string queueName)
        {
            this.autoConnection = autoConnection;
            this.autoConnection.ModelCallbackHandler = this.ConsumeMessages;
            this.autoConnection.ConnectionFactory.RequestedHeartbeat = HEARTBEATINTERVAL;
            this.queueName = queueName;
            this.frameReceivedHandler = null;
            this.deserializationHandler = null;
            this.inbox = new Queue<Frame>();
            this.messageCheckInterval = 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by StartSubscription; sender is not used. An
        /// exception from Utilize is logged and rethrown.
        /// </summary>
        private void Subscribe(object sender)
        {
                try
                {
                    autoConnection.Utilize();
                }
                catch (Exception ex)
                {
                    log.Error("An unhandled exception occured while receiving messages", ex);
                    throw;
                }
        }

        public void StartSubscription()
        {
            FunctionLogger.Log(this.log, "SubscriptionAgent.StartSubscription");
            // Set before queuing so the loop does not exit on its first check.
            this.running = true;
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.Subscribe));
        }

        public void StopSubscription()
        {
            // The loop exits at its next check, which can take up to the five-second poll, or up
            // to one second during an interval wait.
            this.running = false;
            this.autoConnection.StopAutoConnecting();
        }

        /// <summary>
        /// Receives the consuming channel, the frame and the delivery's reply-to.
        /// </summary>
        public delegate void OnFrameReceivedDelegate(IModel channel, Frame frame, string replyTo);

        /// <summary>
        /// May return null or throw for a body it cannot read; both end as a logged, discarded and
        /// acknowledged message.
        /// </summary>
        public delegate Frame OnDeserializationDelegate(byte[] frameBytes);
    }
}
