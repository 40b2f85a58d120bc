/*
 * These tests check that messages sent by the sender bots, and by one facade, reach listener bots
 * or a plain queue subscription through the broker, and that the feature cache reads back the
 * features it wrote. Each broker test makes its own exchange and queue, creates a listener and a
 * sender from their factories with guest credentials, and starts both. It then sends frames and
 * waits with Broker.WaitFor until the expected number has arrived before it checks content and
 * order. The handlers collect into ConcurrentQueue instances because they may run on a thread
 * other than the test's. Each test stops both ends in a finally block, so a failed assertion still
 * shuts them down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Torlador;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Bots.Facades;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Settings;
using Torlador.HighAvailabilityMessaging.Bots.Feature;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Xunit;

namespace Tests
{
    public class EventBotTests
    {
        /// <summary>
        /// The sending feature carries only the exchange and topic, and the listening feature
        /// carries only the queue. Delivery therefore depends on the binding that Broker.Declare
        /// makes between that exchange and queue under the topic. The names come from
        /// Broker.Unique, with a prefix for each kind of test.
        /// </summary>
        private static FrameFeature Route(string topic, out FrameFeature listening)
        {
            string exchange = Broker.Unique("events"), queue = Broker.Unique("events-q");
            Broker.Declare(exchange, queue, topic);
            listening = Broker.Feature(null, null, queue);
            return Broker.Feature(exchange, topic, null);
        }

        [Fact]
        public void EachFileStatusEventReachesItsOwnHandler()
        {
            // Only sending has an initializer here. listening is declared without a value and is
            // assigned through the out parameter while Route runs.
            FrameFeature listening, sending = Route("status", out listening);
            var received = new ConcurrentQueue<string>();
            // Each of the six handlers tags its entry with its own event name. An event sent to
            // the wrong handler shows up as a wrong tag, not just as a wrong count.
            var listener = FileStatusListenerBotFactory.Create(new FileStatusListenerBotConfig(Broker.Config()), listening,
                (bot, e, r) => received.Enqueue("FileReceived " + e.FileName),
                (bot, e, r) => received.Enqueue("FilePartReceived " + e.FileName),
                (bot, e, r) => received.Enqueue("FileSent " + e.FileName),
                (bot, e, r) => received.Enqueue("FilePartSent " + e.FileName),
                (bot, e, r) => received.Enqueue("FileConversionStarted " + e.FileName),
                (bot, e, r) => received.Enqueue("FileConversionCompleted " + e.FileName),
                "guest", "guest", null);
            var sender = FileStatusSenderBotFactory.Create(new FileStatusSenderBotConfig(Broker.Config()), sending, "guest", "guest", null);
            listener.StartListening();
            sender.StartSending();
            try
            {
                Guid id = Guid.NewGuid();
                // The file names "1" to "6" number the sends, so the expected strings below show
                // both which handler ran and in what order. The two conversion events take a
                // number in place of the transfer Guid.
                sender.SendFileStatus(new FrameEventFileReceived(id, "1", "src", 1, ""));
                sender.SendFileStatus(new FrameEventFilePartReceived(id, "2", "src", 1, 1, ""));
                sender.SendFileStatus(new FrameEventFileSent(id, "3", "dst", 1, ""));
                sender.SendFileStatus(new FrameEventFilePartSent(id, "4", "dst", 1, 1, ""));
                sender.SendFileStatus(new FrameEventFileConversionStarted(5, "5", "shp"));
                sender.SendFileStatus(new FrameEventFileConversionCompleted(6, "6", "shp"));
                // WaitFor's result is asserted, so a missing event fails here instead of producing
                // a shorter list below.
                Assert.True(Broker.WaitFor(() => received.Count == 6));
                // A ConcurrentQueue enumerates in enqueue order, so this checks that the events
                // arrived in the order they were sent.
                Assert.Equal(new[] { "FileReceived 1", "FilePartReceived 2", "FileSent 3", "FilePartSent 4", "FileConversionStarted 5", "FileConversionCompleted 6" }, received);
            }
            finally { sender.StopSending(); listener.StopListening(); }
        }

        [Fact]
        public void JobEventsArriveWithTheirJobId()
        {
            FrameFeature listening, sending = Route("job", out listening);
            var received = new ConcurrentQueue<FrameEvent>();
            // A single frame handler receives all four job events. The checks below separate them
            // by EventType and by concrete class.
            var listener = JobListenerBotFactory.Create(new JobBotConfig(Broker.Config()), listening, (bot, frame, replyTo) => received.Enqueue(frame), "guest", "guest", null);
            var sender = JobSenderBotFactory.Create(new JobBotConfig(Broker.Config()), sending, null, "guest", "guest", null);
            listener.StartReceivingJobs();
            sender.StartSendingJobs();
            try
            {
                Guid id = Guid.NewGuid();
                sender.SendJobStart(id);
                sender.SendJobPause(id);
                sender.SendJobResume(id);
                sender.SendJobStop(id);
                Assert.True(Broker.WaitFor(() => received.Count == 4));
                // The event types must arrive in send order: start, pause, resume, stop.
                Assert.Equal(new List<EventType> { EventType.JobStart, EventType.JobPause, EventType.JobResume, EventType.JobStop }, received.Select(f => f.EventType).ToList());
                // Assert.IsType requires the exact class and returns it typed, which makes JobID
                // readable. Every event must carry the same id that was sent.
                Assert.Equal(id, Assert.IsType<FrameEventJobStart>(received.ElementAt(0)).JobID);
                Assert.Equal(id, Assert.IsType<FrameEventJobPause>(received.ElementAt(1)).JobID);
                Assert.Equal(id, Assert.IsType<FrameEventJobResume>(received.ElementAt(2)).JobID);
                Assert.Equal(id, Assert.IsType<FrameEventJobStop>(received.ElementAt(3)).JobID);
            }
            finally { sender.StopSendingJobs(); listener.StopReceivingJobs(); }
        }

        [Fact]
        public void TankVolumeArrives()
        {
            FrameFeature listening, sending = Route("tank", out listening);
            var received = new ConcurrentQueue<FrameSample>();
            var listener = TankListenerBotFactory.Create(new TankListenerBotConfig(Broker.Config()), listening, (bot, frame, replyTo) => received.Enqueue(frame), "guest", "guest", null);
            var sender = TankSenderBotFactory.Create(new TankSenderBotConfig(Broker.Config()), sending, null, "guest", "guest", null);
            listener.Start();
            sender.Start();
            try
            {
                // 12.5, 200 and 1.75 are exactly representable as float. This lets the exact
                // Assert.Equal below compare them without a tolerance.
                sender.SendTankVolume(12.5f, 200f, 1.75f);
                Assert.True(Broker.WaitFor(() => received.Count == 1));
                var tank = Assert.IsType<FrameSampleTank>(received.Single());
                // The three arguments must land in CurrentVolume, MaxVolume and Rate, in that
                // order.
                Assert.Equal(new[] { 12.5f, 200f, 1.75f }, new[] { tank.CurrentVolume, tank.MaxVolume, tank.Rate });
            }
            finally { sender.Stop(); listener.Stop(); }
        }

        [Fact]
        public void WebPageArrivesFromTheBotAndFromTheFacade()
        {
            // Route is not used here because the sender's feature has no topic. The bot names its
            // routing key on each send, and the queue is bound only under "dev-WebPage".
            string exchange = Broker.Unique("webpage"), queue = Broker.Unique("webpage-q");
            Broker.Declare(exchange, queue, "dev-WebPage");
            var received = new ConcurrentQueue<FrameEventWebPage>();
            var listener = WebPageListenerBotFactory.Create(new WebPageBotConfig(Broker.Config()), Broker.Feature(null, null, queue),
                (bot, frame, replyTo) => received.Enqueue((FrameEventWebPage)frame), "guest", "guest", null);
            var sender = WebPageSenderBotFactory.Create(new WebPageBotConfig(Broker.Config()), Broker.Feature(exchange, null, null), null, "guest", "guest", null);
            // The facade publishes to the same exchange. Its send with "dev" must arrive on the
            // queue bound under "dev-WebPage", which the count of two below requires.
            var facade = WebPageSenderBotFacade.GetInstance(WebPageSenderBotFacadeSettingsFactory.Create(Broker.Feature(exchange, null, null), null, null));
            listener.StartReceivingWebPages();
            sender.Start();
            try
            {
                sender.SendWebPage(new FrameEventWebPage("http://localhost/bot", URLPriority.Low), "dev-WebPage");
                facade.SendWebURL("http://localhost/facade", URLPriority.High, "dev");
                Assert.True(Broker.WaitFor(() => received.Count == 2));
                // The bot and the facade can arrive in either order, so the pages are sorted by
                // URL. "…/bot" sorts before "…/facade", which fixes the indexes used below.
                var pages = received.OrderBy(p => p.URL).ToList();
                Assert.Equal("http://localhost/bot", pages[0].URL);
                Assert.Equal(URLPriority.Low, pages[0].Priority);
                Assert.Equal("http://localhost/facade", pages[1].URL);
                Assert.Equal(URLPriority.High, pages[1].Priority);
            }
            finally { sender.Stop(); facade.Stop(); listener.StopReceivingWebPages(); }
        }

        [Fact]
        public void PolygonReachesABoundQueue()
        {
            FrameFeature listening, sending = Route("polygon", out listening);
            var received = new ConcurrentQueue<Frame>();
            // A raw SubscriptionAgent replaces a listener bot here. It reads the queue named by
            // the listening feature directly.
            var subscriber = new SubscriptionAgent(ConnectionHelpers.CreateAutoConnection(Broker.Host, "guest", "guest", Broker.Port, "/", 3, 1000), listening.QueueName);
            // Each message body is decoded as UTF-8 and parsed with FrameHelper.FromJSON. A frame
            // that arrives of the right type shows that the polygon bot publishes UTF-8 JSON.
            subscriber.DeserializationHandler = bytes => FrameHelper.FromJSON(Encoding.UTF8.GetString(bytes));
            subscriber.FrameReceivedHandler = (channel, frame, replyTo) => received.Enqueue(frame);
            var sender = PolygonSenderBotFactory.Create(new PolygonBotConfig(Broker.Config()), sending, null, "guest", "guest", null);
            subscriber.StartSubscription();
            sender.StartSendingPolygons();
            try
            {
                // The call takes five points, then five floats, then two ints. Every value is
                // distinct, so a field filled from the wrong argument shows up.
                sender.SendPolygon(new GPSPoint(1, 2), new GPSPoint(3, 4), new GPSPoint(5, 6), new GPSPoint(7, 8), new GPSPoint(9, 10), 1.5f, 2.5f, 90f, 4f, 300f, 11, 12);
                Assert.True(Broker.WaitFor(() => received.Count == 1));
                var polygon = Assert.IsType<FramePolygonData>(received.Single());
                // The first point must become Vertices0 (1, 2), the fourth Vertices3 (7, 8) and
                // the fifth ReferencePoint (9, 10). Vertices1 and Vertices2 are not checked.
                Assert.Equal(new float[] { 1, 2, 7, 8, 9, 10 }, new[] { polygon.Vertices0.Latitude, polygon.Vertices0.Longitude, polygon.Vertices3.Latitude, polygon.Vertices3.Longitude, polygon.ReferencePoint.Latitude, polygon.ReferencePoint.Longitude });
                // The floats must map in order to ActualRate, TargetRate, Cog, Sog and Altitude,
                // and then 11 and 12 to ProductNumber and PolygonID.
                Assert.Equal(new[] { 1.5f, 2.5f, 90f, 4f, 300f }, new[] { polygon.ActualRate, polygon.TargetRate, polygon.Cog, polygon.Sog, polygon.Altitude });
                Assert.Equal(new[] { 11, 12 }, new[] { polygon.ProductNumber, polygon.PolygonID });
            }
            finally { sender.StopSendingPolygons(); subscriber.StopSubscription(); }
        }

        [Fact]
        public void FeatureCacheLoadsDumpedFeaturesByTypeAndRole()
        {
            // The cache writes under a fresh temporary directory, so LoadFeatures sees only the
            // three features dumped here.
            var cache = new FeatureCache("dev", Broker.TempDirectory());
            cache.DumpFeature(new FrameFeature("dev", BotType.DFT, BotRoleType.Sending, "h", 1, "/", true) { ExchangeName = "DFT" });
            cache.DumpFeature(new FrameFeature("dev", BotType.DFT, BotRoleType.Listening, "h", 1, "/", true) { QueueName = "dev-DFT" });
            // This Job feature is inactive and only listening. Nothing is dumped for its sending
            // role.
            cache.DumpFeature(new FrameFeature("dev", BotType.Job, BotRoleType.Listening, "h", 1, "/", false));
            var features = cache.LoadFeatures();
            // LoadFeatures groups by BotType and then by role. The keys are sorted because
            // dictionary order is not fixed, and the expected order follows the enum order of DFT
            // and Job.
            Assert.Equal(new List<BotType> { BotType.DFT, BotType.Job }, features.Keys.OrderBy(k => k).ToList());
            Assert.Equal("DFT", features[BotType.DFT][BotRoleType.Sending].ExchangeName);
            Assert.Equal("dev-DFT", features[BotType.DFT][BotRoleType.Listening].QueueName);
            Assert.False(features[BotType.Job][BotRoleType.Listening].Active);
            // A role that was never dumped has no entry; it is not an empty feature.
            Assert.False(features[BotType.Job].ContainsKey(BotRoleType.Sending));
        }
    }
}
