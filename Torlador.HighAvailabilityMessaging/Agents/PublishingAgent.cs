/*
 * Queues frames from any thread and publishes them to one RabbitMQ exchange from a background
 * loop. Callers add frames through AddToOutbox, which wraps each in a Message and enqueues it
 * under a lock. StartPublishing sets the running flag and queues Publish on the thread pool, which
 * calls Utilize on the AutoConnection; PublishMessages is registered as that connection's model
 * callback. That loop takes one message per pass, serializes its frame, picks the reply-to and
 * routing key, publishes it and reports it to the optional frame-sent handler. A changed
 * connection setting or a failed publish ends the loop with an exception, and a failed message
 * goes back into the outbox; StopPublishing clears the flag so the loop exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RabbitMQ.Client;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using log4net;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Torlador.HighAvailabilityMessaging.Agents
{
    public class PublishingAgent
    {
        /// <summary>
        /// Shared between the threads calling AddToOutbox and the publishing loop; every access
        /// locks on the queue itself.
        /// </summary>
        private Queue<Message> outbox;
        /// <summary>
        /// Volatile so that the loop on the pool thread sees the write from StopPublishing on its
        /// next pass.
        /// </summary>
        private volatile bool running;
        /// <summary>
        /// Set by the connection-setting properties only when a value actually changes, and cleared
        /// by PublishMessages just before it throws to force a reconnect.
        /// </summary>
        private bool reconnectNeeded;
        /// <summary>
        /// Default reply-to for messages that carry none of their own.
        /// </summary>
        private string replyTo;
        private string exchange;
        private AutoConnection autoConnection;
        private OnFrameSentDelegate frameSentHandler;
        private OnSerializationDelegate serializationHandler;
        /// <summary>
        /// Replaced by the constructors that take an ILog; the detail logger is never replaced.
        /// </summary>
        private ILog log = LogManager.GetLogger("PublishingAgent");
        private ILog log_detail = LogManager.GetLogger("PublishingAgent-Detail");
        /// <summary>
        /// Default routing key for messages without a Destination; stays empty unless the
        /// five-argument constructor sets it.
        /// </summary>
        private string routingKey = "";

        public PublishingAgent(AutoConnection autoConnection, string exchange, string replyTo)
        {
            this.SetRequiredMembers(autoConnection, exchange, replyTo);
        }

        public PublishingAgent(AutoConnection autoConnection, string exchange, string replyTo, ILog log)
        {
            this.SetRequiredMembers(autoConnection, exchange, replyTo);
            this.log = log;
        }

        public PublishingAgent(AutoConnection autoConnection, string exchange, string replyTo, ILog log, string routingKey)
        {
            this.SetRequiredMembers(autoConnection, exchange, replyTo);
            this.log = log;
            this.routingKey = routingKey;
        }

        /// <summary>
        /// True only when nothing is queued. The message being published has already been taken
        /// out, so Idle can be true while the last publish is still in progress, and it turns false
        /// again if that publish fails and the message is re-added.
        /// </summary>
        public bool Idle
        {
            get
            {
                lock (this.outbox)
                {
                    return this.outbox.Count == 0;
                }
            }
        }

        public string ReplyTo
        {
            get { return this.replyTo; }
            set { this.replyTo = value; }
        }

        public string RoutingKey
        {
            get { return this.routingKey; }
        }

        public string Exchange
        {
            get { return this.exchange; }
            set { this.exchange = value; }
        }

        public AutoConnection AutoConnection
        {
            get
            {
                return this.autoConnection;
            }
        }

        public OnFrameSentDelegate FrameSentHandler
        {
            get { return this.frameSentHandler; }
            set { this.frameSentHandler = value; }
        }

        public OnSerializationDelegate SerializationHandler
        {
            get { return this.serializationHandler; }
            set { this.serializationHandler = value; }
        }

        public string HostName
        {
            get { return this.autoConnection.ConnectionFactory.HostName; }
            // Setting the same host again does nothing; a different one marks a reconnect, which
            // the loop acts on at the start of its next pass. Port, UserName and Password below
            // work the same way.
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
        /// Shared by all constructors; it registers PublishMessages as the connection's model
        /// callback and creates the empty outbox before any message can be added.
        /// </summary>
        private void SetRequiredMembers(AutoConnection autoConnection, string exchange, string replyTo)
        {
            this.autoConnection = autoConnection;
            this.autoConnection.ModelCallbackHandler = this.PublishMessages;
            this.exchange = exchange;
            this.replyTo = replyTo;
            this.serializationHandler = null;
            this.outbox = new Queue<Message>();
        }

        /// <summary>
        /// Returns null instead of blocking when the outbox is empty, which the loop takes as a cue
        /// to sleep.
        /// </summary>
        private Message TakeFromOutbox()
        {
            lock (this.outbox)
            {
                if (this.outbox.Count > 0)
                {
                    return this.outbox.Dequeue();
                }
                    return null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by StartPublishing; the sender argument is not used.
        /// Any exception from Utilize is logged here and rethrown.
        /// </summary>
        private void Publish(object sender)
        {
                try
                {
                    autoConnection.Utilize();
                    this.log.DebugFormat("Finished connection utilization. [Exchange: {0}]", this.exchange);
                }
                catch (Exception ex)
                {
                    log.Error("An unhandled exception occured while publishing messages", ex);
                    throw;
                }
        }

        private void AddMessageToOutbox(Message message)
        {
            lock (this.outbox)
            {
                this.outbox.Enqueue(message);
            }
        }

        /// <summary>
        /// Runs on the publishing thread right after BasicPublish, with the routing key that was
        /// actually used rather than the agent's default.
        /// </summary>
        private void OnFrameSent(Frame frame, string route)
        {
            if (this.frameSentHandler != null)
            {
                // The frame is already published, so a failing handler must not put it back in the outbox.
                try
                {
                    this.frameSentHandler(frame, route);
                }
                catch (Exception ex)
                {
                    this.log.Error("An unhandled exception occured in the frame sent handler", ex);
                }
            }
        }

        /// <summary>
        /// With no handler set, the frame's whole object graph is written with BinaryFormatter,
        /// which is what SubscriptionAgent reads by default; a custom serializer here needs a
        /// matching deserialization handler on the receiving side.
        /// </summary>
        private byte[] OnSerialization(Frame frame)
        {
            if (this.serializationHandler != null)
            {
                return this.serializationHandler(frame);
            }
            else
            {
                BinaryFormatter bf = new BinaryFormatter();
                MemoryStream ms = new MemoryStream();
                bf.Serialize(ms, frame);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Runs for as long as running is true. It returns normally only after StopPublishing;
        /// otherwise it leaves by throwing, either to reconnect after a setting change or after a
        /// failed publish.
        /// </summary>
        private void PublishMessages(AutoConnection sender, IModel model)
        {
            while (this.running)
            {
                    this.log_detail.Debug("Begin: while (running)");
                    // Checked before a message is taken, so leaving to reconnect never removes a
                    // message from the outbox.
                    if (this.reconnectNeeded)
                    {
                        this.reconnectNeeded = false;
                        string exceptionMsg = "Reconnecting to change config values";
                        this.log.Info(exceptionMsg);
                        // Thrown outside the try below, so nothing is re-added to the outbox on
                        // this exit.
                        throw new ChannelClosedException(exceptionMsg);
                    }
                    Message message = this.TakeFromOutbox();
                    try
                    {
                        if (message != null)
                        {
                            byte[] frameBytes = this.OnSerialization(message.Frame);
                            IBasicProperties properties = model.CreateBasicProperties();
                            // A reply-to given on the message wins over the agent's own; for
                            // example, a message with ReplyTo "b" goes out with "b" even when the
                            // agent was built with "a".
                            if (message.ReplyTo != null)
                            {
                                properties.ReplyTo = message.ReplyTo;
                            }
                            else
                            {
                                properties.ReplyTo = this.replyTo;
                            }

                            // Same precedence for the route: the message's Destination if set,
                            // otherwise the agent's routing key.
                            string routekey = this.routingKey;
                            if (message.Destination != null)
                            {
                                routekey = message.Destination;
                            }

                            // Mandatory is always false; the immediate flag comes from the
                            // message, set through the AddToOutbox overload that takes it.
                            model.BasicPublish(this.exchange, routekey, false, message.Immediate, properties, frameBytes);
                            this.OnFrameSent(message.Frame, routekey);
                        }
                        else
                        {
                            // With the outbox empty, waits 100 ms before polling again, which also
                            // bounds how long StopPublishing takes to end an idle loop.
                            Thread.Sleep(100);
                        }
                    }
                    catch (Exception ex)
                    {
                        string message_format = string.Format("An exception occured while publishing message. Re-adding to outbox. [Message: {0}]", message);
                        this.log.Error(message_format, ex);
                        // The message goes to the back, so with [A, B] queued and A failing, the
                        // order becomes [B, A]; the exception is then rethrown to end this loop.
                        this.AddMessageToOutbox(message);
                        throw;
                    }
            }
            this.log.DebugFormat("No longer running, exiting publishing loop. [Exchange Name: {0}]", this.exchange);
        }

        public void AddToOutbox(Frame frame)
        {
            FunctionLogger.Log(this.log, "PublishingAgent.AddToOutbox", frame);
            Message message = new Message(frame);
            this.AddMessageToOutbox(message);
        }

        public void AddToOutbox(Frame frame, string destination)
        {
            FunctionLogger.Log(this.log, "PublishingAgent.AddToOutbox", frame, destination);
            Message message = new Message(frame, destination);
            this.AddMessageToOutbox(message);
        }

        public void AddToOutbox(Frame frame, string destination, string replyTo)
        {
            FunctionLogger.Log(this.log, "PublishingAgent.AddToOutbox", frame, destination, replyTo);
            Message message = new Message(frame, destination, replyTo);
            this.AddMessageToOutbox(message);
        }

        /// <summary>
        /// Sets no destination, so the message uses the agent's routing key; replyTo is assigned
        /// after construction.
        /// </summary>
        public void AddToOutbox(Frame frame, bool immediate, string replyTo)
        {
            FunctionLogger.Log(this.log, "PublishingAgent.AddToOutbox", frame, immediate, replyTo);
            Message message = new Message(frame, immediate);
            message.ReplyTo = replyTo;
            this.AddMessageToOutbox(message);
        }

        public void StartPublishing()
        {
            FunctionLogger.Log(this.log, "PublishingAgent.StartPublishing");
            // Set before the work item is queued, so the loop does not see a stale false and exit
            // at once.
            this.running = true;
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.Publish));
        }

        public void StopPublishing()
        {
            FunctionLogger.Log(this.log, "PublishingAgent.StopPublishing");
            // The loop exits at its next check, after the current publish or the 100 ms sleep
            // finishes.
            this.running = false;
            this.autoConnection.StopAutoConnecting();
        }

        /// <summary>
        /// Called after each successful publish with the frame and the routing key it went out
        /// with.
        /// </summary>
        public delegate void OnFrameSentDelegate(Frame frame, string route);

        /// <summary>
        /// Must return the complete message body for the given frame.
        /// </summary>
        public delegate byte[] OnSerializationDelegate(Frame frame);
    }
}
