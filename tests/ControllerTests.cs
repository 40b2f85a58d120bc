/*
 * Integration tests for the field traffic controller and the bots and facades it serves, run on
 * the local broker and its management HTTP API. ControllerFixture is built once for the class
 * through IClassFixture. It declares the traffic-control exchange and queue, starts one controller
 * and an admin feature sender, and gives helpers that register a device, start its feature
 * listener and enable a feature, each waiting for the result. Tests then check the frames that
 * callbacks push into concurrent queues, and the users, queues and permissions that the management
 * client reads. Devices get Unique names because every test shares the one controller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;
using Torlador.HighAvailabilityMessaging.Bots;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.Bots.Facades;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Configs;
using Torlador.HighAvailabilityMessaging.Bots.Facades.Settings;
using Torlador.HighAvailabilityMessaging.Bots.FieldTrafficController;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.Exceptions;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.RabbitMQAPIClient;
using Xunit;

namespace Tests
{
    // One field traffic controller on the local broker, its traffic-control exchange and queue declared as the library does.
    public class ControllerFixture : IDisposable
    {
        public const string ApiUrl = "http://localhost:15672/api";
        public readonly FieldTrafficControllerBot Controller;
        public readonly FeatureSenderBot Admin;
        public readonly RabbitMQHTTPManagementClient Api = new RabbitMQHTTPManagementClient(ApiUrl, "guest", "guest");

        /// <summary>
        /// Caller pairs go in first, then each traffic-control default is added only where its key
        /// is still missing, so a caller can override any of them;
        /// TrafficControlConfig("TrafficControlKey", "guest-trafficcontrol") keeps that key and
        /// fills in the other eight defaults.
        /// </summary>
        public static Dictionary<string, string> TrafficControlConfig(params string[] keyValues)
        {
            var config = Broker.Config(keyValues);
            foreach (var pair in new Dictionary<string, string> {
                { "BrokerUsername", "guest" }, { "BrokerPassword", "guest" }, { "TrafficControlBrokerHostName", Broker.Host }, { "TrafficControlBrokerPort", "5672" },
                { "TrafficControlExchange", "TrafficControl" }, { "TrafficControlQueue", "FTC-trafficcontrol" }, { "TrafficControlKey", "FTC-trafficcontrol" },
                { "TrafficControlMaxConnectionAttempts", "3" }, { "TrafficControlReconnectDelay", "1000" } })
                if (!config.ContainsKey(pair.Key))
                    config[pair.Key] = pair.Value;
            return config;
        }

        public ControllerFixture()
        {
            // Declared before the controller starts, with the same names as the TrafficControl
            // defaults above.
            Broker.Declare("TrafficControl", "FTC-trafficcontrol", "FTC-trafficcontrol");
            Controller = FieldTrafficControllerBotFactory.Create(new FieldTrafficControllerBotConfig(TrafficControlConfig(
                "PrimaryBrokerHostName", Broker.Host, "PrimaryBrokerPort", "5672", "PowerMonitoringExchange", "PowerMonitoring", "PowerMonitoringTopic", "power",
                "PrimaryManagementURL", ApiUrl, "PrimaryManagementUsername", "guest", "PrimaryManagementPassword", "guest",
                "TrafficControlManagementURL", ApiUrl, "TrafficControlManagementUsername", "guest", "TrafficControlManagementPassword", "guest")), null);
            Controller.Start();
            // The admin sends the device and feature frames for the tests under the name "admin".
            Admin = FeatureSenderBotFactory.Create(new FeatureSenderBotConfig(TrafficControlConfig()), null, null, "admin", null);
            Admin.StartSendingFeatures();
        }

        /// <summary>
        /// Returns only once the device's "-trafficcontrol" queue shows in the management API,
        /// which the tests take as the registration being done; after 20 seconds the assertion
        /// fails instead.
        /// </summary>
        public void Register(string device, string password)
        {
            Admin.SendActiveDeviceFrame(device, password);
            Assert.True(Broker.WaitFor(() => Api.QueueExists("/", device + "-trafficcontrol")));
        }

        // A device's feature listener, every feature delegate feeding one queue.
        public FeatureListenerBot Listen(string device, string password, string cacheDirectory, ConcurrentQueue<FrameFeature> features)
        {
            // TempFileDirectory is the listener's cache folder;
            // FeaturesAreEnabledSentBackCachedAndDisabled reuses one folder across two listeners.
            var config = new FeatureListenerBotConfig(TrafficControlConfig("TempFileDirectory", cacheDirectory));
            // All nine delegates feed the same queue, so tests find a feature by its type, role
            // and Active flag, not by which delegate ran.
            var listener = FeatureListenerBotFactory.CreateFull(config, device,
                (c, f, r) => features.Enqueue(f), (c, f, r) => features.Enqueue(f), (c, f, r) => features.Enqueue(f), (c, f, r) => features.Enqueue(f),
                (c, f, r) => features.Enqueue(f), (c, f, r) => features.Enqueue(f), (c, f, r) => features.Enqueue(f), (c, f, r) => features.Enqueue(f),
                (c, f, r) => features.Enqueue(f), password, null);
            listener.StartListening();
            return listener;
        }

        public FrameFeature Enable(string device, BotType type, BotRoleType role, ConcurrentQueue<FrameFeature> features)
        {
            Admin.SendFrameFeature(device, type, role, true);
            FrameFeature feature = null;
            // The lambda stores the match in feature as it searches, so Enable returns the active
            // feature the controller sent back, with its connection details.
            Assert.True(Broker.WaitFor(() => (feature = features.FirstOrDefault(f => f.FeatureType == type && f.FeatureRoleType == role && f.Active)) != null));
            return feature;
        }

        public void Dispose()
        {
            // The admin stops before the controller it sends to.
            Admin.StopSendingFeatures();
            Controller.Stop();
        }
    }

    public class ControllerTests : IClassFixture<ControllerFixture>
    {
        private readonly ControllerFixture ftc;

        public ControllerTests(ControllerFixture fixture) { ftc = fixture; }

        /// <summary>
        /// Opens and closes a plain client connection; only BrokerUnreachableException counts as a
        /// refused login, and any other exception fails the calling test.
        /// </summary>
        private static bool CanLogIn(string user, string password)
        {
            try
            {
                using (new ConnectionFactory { HostName = Broker.Host, UserName = user, Password = password }.CreateConnection())
                    return true;
            }
            catch (BrokerUnreachableException) { return false; }
        }

        [Fact]
        public void DeviceRegistrationCreatesItsUserAndQueueAndInactiveDeviceRemovesThem()
        {
            string device = Broker.Unique("dev");
            ftc.Register(device, "pw-1");
            // The device frame's text form must not reveal the password.
            Assert.DoesNotContain("pw-1", new FrameDevice(device, "pw-1").ToString());
            Assert.Contains(device, ftc.Api.GetListOfUsers());
            Assert.True(CanLogIn(device, "pw-1"));
            // A newly registered device may write only to the traffic-control queue and exchange,
            // each name anchored by ^ and $.
            Assert.Equal("^FTC-trafficcontrol$|^TrafficControl$", ftc.Api.GetPermissions(device, "/")["write"]);

            ftc.Admin.SendInactiveDeviceFrame(device);
            // Deregistration is awaited through the queue; the user and its login are checked only
            // after the queue has gone.
            Assert.True(Broker.WaitFor(() => !ftc.Api.QueueExists("/", device + "-trafficcontrol")));
            Assert.DoesNotContain(device, ftc.Api.GetListOfUsers());
            Assert.False(CanLogIn(device, "pw-1"));
        }

        [Fact]
        public void FeaturesAreEnabledSentBackCachedAndDisabled()
        {
            string device = Broker.Unique("dev"), cache = Broker.TempDirectory();
            ftc.Register(device, "pw");
            var features = new ConcurrentQueue<FrameFeature>();
            var listener = ftc.Listen(device, "pw", cache, features);
            try
            {
                FrameFeature listening = ftc.Enable(device, BotType.DFT, BotRoleType.Listening, features);
                // A listening DFT feature names the queue "<device>-DFT" and gives the broker
                // host, port and virtual host.
                Assert.Equal(device + "-DFT", listening.QueueName);
                Assert.Equal(new object[] { Broker.Host, 5672, "/" }, new object[] { listening.Hostname, listening.Port, listening.VirtualHost });
                Assert.True(ftc.Api.QueueExists("/", device + "-DFT"));
                // Read permission now covers every resource whose name starts with the device
                // name.
                Assert.Equal("^" + device + ".*", ftc.Api.GetPermissions(device, "/")["read"]);

                FrameFeature sending = ftc.Enable(device, BotType.Job, BotRoleType.Sending, features);
                Assert.Equal(new[] { "Job", "Job" }, new[] { sending.ExchangeName, sending.Topic });
                // Enabling a sending Job feature appends "|^Job$" to the write permission seen at
                // registration.
                Assert.Contains("|^Job$", ftc.Api.GetPermissions(device, "/")["write"]);

                var cached = new ConcurrentQueue<FrameFeature>();
                // A second listener on the same cache folder is stopped right after it starts, and
                // the asserts below run without waiting, so the features are expected to come from
                // the cache during StartListening.
                ftc.Listen(device, "pw", cache, cached).StopListening();
                // Sequence equality here means exactly one DFT feature was replayed, with the
                // queue name checked above.
                Assert.Equal(new[] { device + "-DFT" }, cached.Where(f => f.FeatureType == BotType.DFT).Select(f => f.QueueName));
                Assert.Single(cached, f => f.FeatureType == BotType.Job && f.ExchangeName == "Job");

                ftc.Admin.SendFrameFeature(device, BotType.DFT, BotRoleType.Listening, false);
                ftc.Admin.SendFrameFeature(device, BotType.Job, BotRoleType.Sending, false);
                // Two inactive features in the first listener's queue mean both disables came
                // back.
                Assert.True(Broker.WaitFor(() => features.Count(f => !f.Active) == 2));
                Assert.False(ftc.Api.QueueExists("/", device + "-DFT"));
                // With both features off, the write permission is back to its value at
                // registration.
                Assert.Equal("^FTC-trafficcontrol$|^TrafficControl$", ftc.Api.GetPermissions(device, "/")["write"]);
            }
            finally { listener.StopListening(); }
        }

        [Fact]
        public void FileTravelsBetweenTwoDevicesWithTheFeaturesTheControllerSent()
        {
            string sender = Broker.Unique("dev"), receiver = Broker.Unique("dev");
            ftc.Register(sender, "pw-s");
            ftc.Register(receiver, "pw-r");
            var senderFeatures = new ConcurrentQueue<FrameFeature>();
            var receiverFeatures = new ConcurrentQueue<FrameFeature>();
            var senderListener = ftc.Listen(sender, "pw-s", Broker.TempDirectory(), senderFeatures);
            var receiverListener = ftc.Listen(receiver, "pw-r", Broker.TempDirectory(), receiverFeatures);
            FrameFeature sending = ftc.Enable(sender, BotType.DFT, BotRoleType.Sending, senderFeatures);
            FrameFeature listening = ftc.Enable(receiver, BotType.DFT, BotRoleType.Listening, receiverFeatures);

            var arrived = new ConcurrentQueue<string>();
            // The sender runs on the feature sent back for this device and logs in with the
            // device's own name and password, not as guest.
            var fileSender = FileSenderBotFactory.Create(new FileSenderBotConfig(Broker.Config("FilePartSize", "100", "TempFileDirectory", Broker.TempDirectory())), sending, null, sender, "pw-s", null);
            var fileListener = FileListenerBotFactory.Create(new FileListenerBotConfig(Broker.Config("TempFileDirectory", Broker.TempDirectory())), listening,
                (bot, transferId, fileName, tempFilePath, replyTo, size) => arrived.Enqueue(tempFilePath), receiver, "pw-r", null);
            fileListener.StartListening();
            fileSender.StartSending();
            try
            {
                string path = Path.Combine(Broker.TempDirectory(), "job.rec");
                // The text "0,1,...,99" is 190 digits plus 99 commas, 289 bytes, which is more
                // than the FilePartSize of 100 set above.
                File.WriteAllText(path, string.Join(",", Enumerable.Range(0, 100)));
                fileSender.QueueFileForSend(path);
                Assert.True(Broker.WaitFor(() => arrived.Count == 1));
                // The whole text is compared with the file at the temp path that the listener's
                // callback reported.
                Assert.Equal(File.ReadAllText(path), File.ReadAllText(arrived.Single()));
            }
            finally
            {
                fileSender.StopSending();
                fileListener.StopListening();
                senderListener.StopListening();
                receiverListener.StopListening();
            }
        }

        [Fact]
        public void PowerEventsAreRepublishedToTheMonitoringDevice()
        {
            string monitor = Broker.Unique("mon"), device = Broker.Unique("dev");
            ftc.Register(monitor, "pw-m");
            ftc.Register(device, "pw-d");
            var features = new ConcurrentQueue<FrameFeature>();
            var featureListener = ftc.Listen(monitor, "pw-m", Broker.TempDirectory(), features);
            FrameFeature monitoring = ftc.Enable(monitor, BotType.PowerMonitoring, BotRoleType.Listening, features);
            // A listening PowerMonitoring feature names the queue "<device>-PowerMonitoring".
            Assert.Equal(monitor + "-PowerMonitoring", monitoring.QueueName);

            var received = new ConcurrentQueue<Tuple<EventType, string>>();
            var powerOffSent = new ConcurrentQueue<FrameEventPowerOff>();
            var monitorBot = PowerMonitoringBotFactory.Create(new PowerMonitoringBotConfig(Broker.Config()), monitoring,
                (bot, frame, replyTo) => received.Enqueue(Tuple.Create(frame.EventType, replyTo)), monitor, "pw-m", null);
            // The device's power sender gets only the traffic-control settings and the device's
            // credentials; its callback records each frame it is called with.
            var powerSender = PowerSenderBotFactory.Create(new PowerSenderBotConfig(ControllerFixture.TrafficControlConfig()), (bot, frame, route) => powerOffSent.Enqueue(frame), device, "pw-d", null);
            monitorBot.StartReceivingPower();
            powerSender.StartSendingPowerState();
            try
            {
                powerSender.SendEventPowerOn();
                powerSender.SendEventPowerOff();
                // Both events are expected at the monitor in the order sent, each with replyTo set
                // to the sending device's name, while the sender's callback fires for the
                // power-off event only.
                Assert.True(Broker.WaitFor(() => received.Count == 2));
                Assert.Equal(Tuple.Create(EventType.PowerOn, device), received.ElementAt(0));
                Assert.Equal(Tuple.Create(EventType.PowerOff, device), received.ElementAt(1));
                Assert.Single(powerOffSent);
            }
            finally
            {
                powerSender.StopSendingPowerState();
                monitorBot.StopReceivingPower();
                featureListener.StopListening();
            }
        }

        [Fact]
        public void FacadesDoTheirJobsWithTheApplicationConfig()
        {
            // The feature sender facade registers a device with the controller.
            var featureFacade = FeatureSenderBotFacade.GetInstance(FeatureSenderBotFacadeSettingsFactory.Create(null, null, null));
            string device = Broker.Unique("dev");
            featureFacade.SendActiveDeviceFrame(device, "pw");
            // The controller creating the queue shows that the facade's frame reached it.
            Assert.True(Broker.WaitFor(() => ftc.Api.QueueExists("/", device + "-trafficcontrol")));

            // The power sender facade's events come back from the controller on the power-monitoring exchange.
            string powerQueue = Broker.Unique("power-q");
            // Bound with key "power", the PowerMonitoringTopic the fixture's controller was given,
            // on the PowerMonitoring exchange it was given.
            Broker.Declare("PowerMonitoring", powerQueue, "power");
            var power = new ConcurrentQueue<EventType>();
            var powerMonitor = PowerMonitoringBotFactory.Create(new PowerMonitoringBotConfig(Broker.Config()), Broker.Feature(null, null, powerQueue),
                (bot, frame, replyTo) => power.Enqueue(frame.EventType), "guest", "guest", null);
            powerMonitor.StartReceivingPower();
            var powerFacade = PowerSenderBotFacade.GetInstance(PowerSenderBotFacadeSettingsFactory.Create(null, null));

            // The feature listener facade takes the DFT, DFT status and web page features that reach guest's traffic-control queue.
            Broker.Declare("TrafficControl", "guest-trafficcontrol", "guest-trafficcontrol");
            var features = new ConcurrentQueue<FrameFeature>();
            var settings = FeatureListenerBotFacadeSettingsFactory.CreateForFileManager((c, f, r) => features.Enqueue(f), (c, f, r) => features.Enqueue(f), null);
            // The web page handler is taken from the API settings and set on the file-manager
            // settings, so one facade takes all three feature types.
            settings.OnWebPageFrameFeatureReceivedHandler = FeatureListenerBotFacadeSettingsFactory.CreateForAPI((c, f, r) => features.Enqueue(f), null).OnWebPageFrameFeatureReceivedHandler;
            var listenerFacade = FeatureListenerBotFacade.GetInstance(settings);
            // Overriding TrafficControlKey routes these features to guest-trafficcontrol, the
            // queue declared just above for the listener facade.
            var toGuest = FeatureSenderBotFactory.Create(new FeatureSenderBotConfig(ControllerFixture.TrafficControlConfig("TrafficControlKey", "guest-trafficcontrol")), null, null, "admin", null);
            toGuest.StartSendingFeatures();
            try
            {
                powerFacade.SendPowerOn();
                powerFacade.SendPowerOff();
                Assert.True(Broker.WaitFor(() => power.Count == 2));
                // Order is part of the check: on before off.
                Assert.Equal(new List<EventType> { EventType.PowerOn, EventType.PowerOff }, power.ToList());

                // Job is sent as well, but only three features are awaited and expected.
                foreach (BotType type in new[] { BotType.DFT, BotType.DFTStatus, BotType.WebPage, BotType.Job })
                    toGuest.SendFrameFeature(device, type, BotRoleType.Listening, true);
                Assert.True(Broker.WaitFor(() => features.Count(f => f.DeviceName == device) == 3));
                // Waiting 500 ms after the three arrive lets a Job feature show up if it were
                // delivered, so the exact list below also shows that it was not.
                System.Threading.Thread.Sleep(500);
                Assert.Equal(new List<BotType> { BotType.DFT, BotType.DFTStatus, BotType.WebPage }, features.Where(f => f.DeviceName == device).Select(f => f.FeatureType).ToList());
            }
            finally
            {
                toGuest.StopSendingFeatures();
                listenerFacade.Stop();
                powerFacade.Stop();
                powerMonitor.StopReceivingPower();
                featureFacade.Stop();
            }
        }

        [Fact]
        public void MissingRequiredKeysThrowAndOptionalKeysFallBack()
        {
            // A missing required key throws ConfigKeyNotFound with a message that names a key;
            // with an empty dictionary, the controller's message names
            // TrafficControlBrokerHostName.
            var missing = Assert.Throws<ConfigKeyNotFound>(() => FieldTrafficControllerBotFactory.Create(new FieldTrafficControllerBotConfig(new Dictionary<string, string>()), null));
            Assert.Contains("TrafficControlBrokerHostName", missing.Message);
            // Here the throw comes from reading the BrokerUsername property after the constructor
            // has returned.
            Assert.Contains("BrokerUsername", Assert.Throws<ConfigKeyNotFound>(() => new FeatureListenerBotFacadeConfig(new Dictionary<string, string>()).BrokerUsername).Message);

            var empty = new Dictionary<string, string>();
            var listenerConfig = new FeatureListenerBotConfig(empty);
            // Optional keys fall back instead of throwing: "/" for virtual hosts, 60 for the
            // heartbeat and the system temp folder for TempFileDirectory.
            Assert.Equal("/", listenerConfig.TrafficControlBrokerVirtualHost);
            Assert.Equal(60, listenerConfig.RequestedHeartbeat);
            Assert.Equal(Path.GetTempPath(), listenerConfig.TempFileDirectory);
            Assert.Equal("/", new FieldTrafficControllerBotConfig(empty).PrimaryBrokerVirtualHost);
            Assert.Equal(Path.GetTempPath(), new FileSenderBotConfig(empty).TempFileDirectory);
            // A TempFileDirectory that doesn't exist throws DirectoryNotFoundException when the
            // file listener config's property is read.
            Assert.Throws<DirectoryNotFoundException>(() => new FileListenerBotConfig(Broker.Config("TempFileDirectory", "/no/such/folder")).TempFileDirectory);
        }
    }
}
