/*
 * Integration tests, run against the local broker, for the messaging agents and the
 * auto-reconnecting connection. The first two tests join a PublishingAgent and a SubscriptionAgent
 * through a fresh exchange and queue from Broker, queue frames with AddToOutbox and poll with
 * Broker.WaitFor. They then sleep 500 ms, so that a stray extra delivery would surface before they
 * assert that exactly one frame arrived. The last two call Utilize on an AutoConnection directly
 * and count handler calls to check how its retries end. Agents are stopped in finally blocks, so a
 * failed assertion doesn't leave them running.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using Torlador;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using Xunit;

namespace Tests
{
    public class AgentTests
    {
        /// <summary>
        /// Used only by the first test; the second leaves both agents on their default
        /// serialization.
        /// </summary>
        private static byte[] Serialize(Frame frame) { return Encoding.UTF8.GetBytes(FrameHelper.ToJSON(frame)); }
        private static Frame Deserialize(byte[] bytes) { return FrameHelper.FromJSON(Encoding.UTF8.GetString(bytes)); }

        [Fact]
        public void PublishedFrameReachesSubscriberAndOwnRepliesAreSkipped()
        {
            string exchange = Broker.Unique("agents"), queue = Broker.Unique("agents-q");
            Broker.Declare(exchange, queue, "topic");

            var received = new ConcurrentQueue<Tuple<Frame, string>>();
            var subscriber = new SubscriptionAgent(ConnectionHelpers.CreateAutoConnection(Broker.Host, "guest", "guest", Broker.Port, "/", 3, 1000), queue);
            subscriber.DeserializationHandler = Deserialize;
            subscriber.FrameReceivedHandler = (channel, frame, replyTo) => received.Enqueue(Tuple.Create(frame, replyTo));
            var publisher = new PublishingAgent(ConnectionHelpers.CreateAutoConnection(Broker.Host, "guest", "guest", Broker.Port, "/", 3, 1000), exchange, "sender", log4net.LogManager.GetLogger("test"), "topic");
            publisher.SerializationHandler = Serialize;
            subscriber.StartSubscription();
            publisher.StartPublishing();
            try
            {
                Guid jobId = Guid.NewGuid();
                // Queued with "topic" and the subscriber's queue as extra arguments; the test
                // expects this frame never to be delivered, so only the jobId frame below may
                // arrive.
                publisher.AddToOutbox(new FrameEventJobStart(Guid.NewGuid()), "topic", queue);
                publisher.AddToOutbox(new FrameEventJobStart(jobId));
                Assert.True(Broker.WaitFor(() => received.Count > 0));
                // Waiting for Idle and then 500 ms more gives the first frame time to show up if
                // it were delivered, so Assert.Empty below means something.
                Assert.True(Broker.WaitFor(() => publisher.Idle));
                System.Threading.Thread.Sleep(500);
                Tuple<Frame, string> only;
                Assert.True(received.TryDequeue(out only));
                Assert.Empty(received);
                Assert.Equal(jobId, Assert.IsType<FrameEventJobStart>(only.Item1).JobID);
                // Item2 is the replyTo value, expected to be the name "sender" given to the
                // publisher's constructor.
                Assert.Equal("sender", only.Item2);
            }
            finally
            {
                publisher.StopPublishing();
                subscriber.StopSubscription();
            }
        }

        [Fact]
        public void DefaultSerializationCarriesFramesAndABodyThatIsNoFrameIsDiscarded()
        {
            string exchange = Broker.Unique("agents"), queue = Broker.Unique("agents-q");
            Broker.Declare(exchange, queue, "topic");

            var received = new ConcurrentQueue<Frame>();
            var subscriber = new SubscriptionAgent(ConnectionHelpers.CreateAutoConnection(Broker.Host, "guest", "guest", Broker.Port, "/", 3, 1000), queue);
            subscriber.FrameReceivedHandler = (channel, frame, replyTo) => received.Enqueue(frame);
            var junk = new PublishingAgent(ConnectionHelpers.CreateAutoConnection(Broker.Host, "guest", "guest", Broker.Port, "/", 3, 1000), exchange, "sender", log4net.LogManager.GetLogger("test"), "topic");
            // Ignores the frame it is given and sends a UTF-8 body that is not JSON.
            junk.SerializationHandler = frame => Encoding.UTF8.GetBytes("not a frame");
            // No SerializationHandler here and no DeserializationHandler on the subscriber, so
            // this frame travels on the defaults.
            var publisher = new PublishingAgent(ConnectionHelpers.CreateAutoConnection(Broker.Host, "guest", "guest", Broker.Port, "/", 3, 1000), exchange, "sender", log4net.LogManager.GetLogger("test"), "topic");
            junk.StartPublishing();
            publisher.StartPublishing();
            try
            {
                junk.AddToOutbox(new FrameEventJobStop(Guid.NewGuid()));
                Assert.True(Broker.WaitFor(() => junk.Idle));
                // The subscription starts only after junk is idle, so the non-frame body is
                // already in the queue ahead of the real frame; only the real one is expected to
                // reach the handler.
                subscriber.StartSubscription();
                Guid jobId = Guid.NewGuid();
                publisher.AddToOutbox(new FrameEventJobStart(jobId));
                Assert.True(Broker.WaitFor(() => received.Count > 0));
                System.Threading.Thread.Sleep(500);
                Frame only;
                Assert.True(received.TryDequeue(out only));
                Assert.Empty(received);
                Assert.Equal(jobId, Assert.IsType<FrameEventJobStart>(only).JobID);
            }
            finally
            {
                junk.StopPublishing();
                publisher.StopPublishing();
                subscriber.StopSubscription();
            }
        }

        [Fact]
        public void IOExceptionWhileUsingTheModelIsHandledAsAConnectionError()
        {
            int attempts = 0, disconnects = 0;
            var connection = ConnectionHelpers.CreateAutoConnection(Broker.Host, "guest", "guest", Broker.Port, "/", 3, 10);
            connection.DisconnectHandler = sender => disconnects++;
            // Attempts 1 and 2 throw and attempt 3 returns; the asserts expect Utilize to have
            // returned by then with three callbacks and three disconnects, so each IOException
            // counts like a lost connection and a disconnect also follows the pass that succeeded.
            connection.ModelCallbackHandler = (sender, model) => { if (++attempts < 3) throw new System.IO.IOException("frame read failed"); };
            connection.Utilize();
            Assert.Equal(3, attempts);
            Assert.Equal(3, disconnects);
        }

        [Fact]
        public void NoBrokerCallsMaxConnectionAttemptsReachedAfterTheConfiguredAttempts()
        {
            int disconnects = 0;
            // Port 1 has no broker; with 2 passed where the other tests pass 3, the asserts expect
            // three disconnects, the max-attempts handler called with this same connection, and
            // Running false once Utilize returns.
            var connection = ConnectionHelpers.CreateAutoConnection(Broker.Host, "guest", "guest", 1, "/", 2, 10);
            connection.DisconnectHandler = sender => disconnects++;
            AutoConnection reached = null;
            connection.MaxConnectionAttemptsReachedHandler = sender => reached = sender;
            connection.ModelCallbackHandler = (sender, model) => { };
            connection.Utilize();
            Assert.Same(connection, reached);
            Assert.Equal(3, disconnects);
            Assert.False(connection.Running);
        }
    }
}
