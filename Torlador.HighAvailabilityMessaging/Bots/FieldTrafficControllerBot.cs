/*
 * Acts on frames received on a traffic-control subscription by provisioning two RabbitMQ brokers
 * through their HTTP management clients and AMQP connections. Device frames create or remove a
 * device's users and its "-trafficcontrol" queue. Feature frames declare exchanges and queues,
 * edit the device's write and read permission patterns, and send the frame back to the device's
 * traffic-control destination. Power events are republished through the power-monitoring
 * publisher. The constructor wires the handlers and loads the user lists, and Start must be called
 * before any frame flows; the user lists and the created-name lists are shared state that lets
 * repeat requests skip broker calls.
 */
using log4net;

using RabbitMQ.Client;

using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.FieldTrafficController;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.RabbitMQAPIClient;
using Torlador.HighAvailabilityMessaging.Utilities;

using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System;

namespace Torlador.HighAvailabilityMessaging.Bots
{
  public class FieldTrafficControllerBot
  {
    private static readonly ILog LOG = LogManager.GetLogger("FieldTrafficControllerBot");

    /// <summary>
    /// Management clients for the primary broker and the traffic-control broker; both are built
    /// from BotConfig credentials in SetRequiredMembers.
    /// </summary>
    private RabbitMQHTTPManagementClient PrimaryRabbitMQClient;
    private RabbitMQHTTPManagementClient TrafficControlRabbitMQClient;
    /// <summary>
    /// User names loaded once at construction and then kept in step only by CreateBrokerUser and
    /// DeleteBrokerUser, so users added to a broker by other means later are not seen.
    /// </summary>
    private List<String> PrimaryRabbitMQUserList;
    private List<String> TrafficControlRabbitMQUserList;
    /// <summary>
    /// Names declared by this instance; they start empty on each run, so the first request after
    /// construction declares again.
    /// </summary>
    private List<String> CreatedExchanges = new List<String>();
    private List<String> CreatedQueues = new List<String>();

    /// <summary>
    /// Construction already sends user-list requests to both management endpoints, so both must
    /// answer for the bot to be built.
    /// </summary>
    public FieldTrafficControllerBot(FieldTrafficControllerBotConfig botConfig, SubscriptionAgent trafficControlSubscription, PublishingAgent trafficControlPublisher, ConnectionFactory trafficControlConnectionFactory, PublishingAgent powerMonitoringPublisher, ConnectionFactory featureConnectionFactory)
    {
      FunctionLogger.Log(LOG, "FieldTrafficControllerBot.ctor", trafficControlSubscription, trafficControlPublisher, trafficControlConnectionFactory, powerMonitoringPublisher, featureConnectionFactory);
      SetRequiredMembers(botConfig, trafficControlSubscription, trafficControlPublisher, powerMonitoringPublisher, featureConnectionFactory, trafficControlConnectionFactory);
    }

    private FieldTrafficControllerBotConfig BotConfig { get; set; }
    private SubscriptionAgent TrafficControlSubscription { get; set; }
    private PublishingAgent TrafficControlPublisher { get; set; }
    private ConnectionFactory TrafficControlConnectionFactory { get; set; }
    private PublishingAgent PowerMonitoringPublisher { get; set; }
    private ConnectionFactory FeatureConnectionFactory { get; set; }

    private void SetRequiredMembers(FieldTrafficControllerBotConfig botConfig, SubscriptionAgent trafficControlSubscription, PublishingAgent trafficControlPublisher, PublishingAgent powerMonitoringPublisher, ConnectionFactory featureConnectionFactory, ConnectionFactory trafficControlConnectionFactory)
    {
      BotConfig = botConfig;

      TrafficControlSubscription = trafficControlSubscription;
      // The handler is set here, before Start opens the subscription, so no frame arrives without
      // a handler.
      TrafficControlSubscription.FrameReceivedHandler = OnFrameReceived;

      TrafficControlPublisher = trafficControlPublisher;

      PowerMonitoringPublisher = powerMonitoringPublisher;
      PowerMonitoringPublisher.SerializationHandler = OnSerialization;

      TrafficControlConnectionFactory = trafficControlConnectionFactory;

      FeatureConnectionFactory = featureConnectionFactory;

      PrimaryRabbitMQClient = new RabbitMQHTTPManagementClient(BotConfig.PrimaryManagementURL, BotConfig.PrimaryManagementUsername, BotConfig.PrimaryManagementPassword);
      TrafficControlRabbitMQClient = new RabbitMQHTTPManagementClient(BotConfig.TrafficControlManagementURL, BotConfig.TrafficControlManagementUsername, BotConfig.TrafficControlManagementPassword);

      PrimaryRabbitMQUserList = PrimaryRabbitMQClient.GetListOfUsers();
      TrafficControlRabbitMQUserList = TrafficControlRabbitMQClient.GetListOfUsers();

      // Incoming bytes become Frame objects through OnDeserialization before OnFrameReceived sees
      // them.
      TrafficControlSubscription.DeserializationHandler = OnDeserialization;

      TrafficControlPublisher.SerializationHandler = OnSerialization;
    }


    /// <summary>
    /// Queue name is "&lt;device&gt;-trafficcontrol", e.g. "pump7-trafficcontrol". Existence is
    /// asked of the primary management client in the traffic-control virtual host; when it reports
    /// the queue, declare and bind are skipped.
    /// </summary>
    private void CreateDeviceTrafficControlQueue(String deviceName)
    {
      String queueName = String.Format("{0}-trafficcontrol", deviceName);
      if (PrimaryRabbitMQClient.QueueExists(BotConfig.TrafficControlBrokerVirtualHost, queueName))
      {
        return;
      }
      using (IConnection connection = TrafficControlConnectionFactory.CreateConnection())
      {
        using (IModel channel = connection.CreateModel())
        {
          // Durable, non-exclusive and not auto-deleted, so the queue outlives this connection.
          channel.QueueDeclare(queueName, true, false, false, new Dictionary<String, Object>());
          LOG.DebugFormat("Created queue: Name: {0}, Device: {1}", queueName, deviceName);
          String queueRoutingKey = String.Format("{0}-trafficcontrol", deviceName);
          // The routing key is the same "<device>-trafficcontrol" string that SendFrameFeature
          // uses as the outbox destination.
          channel.QueueBind(queueName, BotConfig.TrafficControlExchange, queueRoutingKey, new Dictionary<String, Object>());
          LOG.DebugFormat("Bound queue: Queue: {0}, Exchange: {1}, Routing key: {2}", queueName, BotConfig.TrafficControlExchange, queueRoutingKey);
        }
      }
    }

    /// <summary>
    /// Declares a durable topic exchange unless this instance has already recorded the name.
    /// </summary>
    private void CreateTopicExchange(String exchangeName)
    {
      if (!CreatedExchanges.Contains(exchangeName))
      {
        using (IConnection connection = FeatureConnectionFactory.CreateConnection())
        {
          using (IModel channel = connection.CreateModel())
          {
            channel.ExchangeDeclare(exchangeName, "topic", true);
            CreatedExchanges.Add(exchangeName);
            LOG.DebugFormat("Created Topic Exchange: {0}", exchangeName);
          }
        }
      }
    }

    /// <summary>
    /// Binds the queue twice: once with the shared topic and once with its own name as routing key.
    /// Messages sent to the topic or addressed straight to the queue name both arrive. E.g.
    /// "pump7-PowerMonitoring" is bound with PowerMonitoringTopic and with "pump7-PowerMonitoring".
    /// </summary>
    private void SetupTopicQueue(String queueName, String topicName, String exchangeName)
    {
      if (!CreatedQueues.Contains(queueName))
      {
        using (IConnection connection = FeatureConnectionFactory.CreateConnection())
        {
          using (IModel channel = connection.CreateModel())
          {
            channel.QueueDeclare(queueName, true, false, false, new Dictionary<String, Object>());
            LOG.DebugFormat("Created queue: {0}", queueName);

            channel.QueueBind(queueName, exchangeName, topicName, new Dictionary<String, Object>());
            channel.QueueBind(queueName, exchangeName, queueName, new Dictionary<String, Object>());
            // Recorded only after both binds succeed, so a failed attempt is declared again next
            // time.
            CreatedQueues.Add(queueName);
            LOG.DebugFormat("Bound topic queue: Queue: {0}, Exchange: {1}, Topic: {2}", queueName, exchangeName, topicName);
          }
        }
      }
    }

    /// <summary>
    /// Each broker is checked against its own cached list. Permissions are set only when the
    /// traffic-control user is newly created.
    /// </summary>
    private void CreateBrokerUser(string deviceName, string password)
    {
      if (!PrimaryRabbitMQUserList.Contains(deviceName))
      {
        PrimaryRabbitMQClient.CreateUser(deviceName, password, false);
        PrimaryRabbitMQUserList.Add(deviceName);
      }

      if (!TrafficControlRabbitMQUserList.Contains(deviceName))
      {
        TrafficControlRabbitMQClient.CreateUser(deviceName, password, false);
        TrafficControlRabbitMQUserList.Add(deviceName);

        // Starts from the device's permissions as the primary broker reports them in the
        // traffic-control virtual host.
        Dictionary<String, String> primaryPermissions = PrimaryRabbitMQClient.GetPermissions(deviceName, BotConfig.TrafficControlBrokerVirtualHost);
        // Read is replaced, not merged. E.g. "^pump7.*" lets the device read any resource whose
        // name starts with "pump7", such as "pump7-trafficcontrol".
        primaryPermissions["read"] = String.Format("^{0}.*", deviceName);

        String trafficControlExchanges = "^FTC-trafficcontrol$|^TrafficControl$";

        // Appending to an empty pattern would leave a leading "|", an empty alternative that
        // matches every name. E.g. "" becomes "^FTC-trafficcontrol$|^TrafficControl$", while "^A$"
        // becomes "^A$|^FTC-trafficcontrol$|^TrafficControl$".
        if (primaryPermissions["write"] == "")
        {
          primaryPermissions["write"] = trafficControlExchanges;
        }
        else
        {
          primaryPermissions["write"] = String.Format("{0}|{1}", primaryPermissions["write"], trafficControlExchanges);
        }

        // Configure is passed as an empty pattern, which RabbitMQ treats as matching no resource.
        TrafficControlRabbitMQClient.SetPermissions(deviceName, BotConfig.TrafficControlBrokerVirtualHost, "", primaryPermissions["write"], primaryPermissions["read"]);
      }
    }

    /// <summary>
    /// Deletes the user on both brokers without checking the lists first; List.Remove returns false
    /// when the name is absent.
    /// </summary>
    private void DeleteBrokerUser(String deviceName)
    {
      PrimaryRabbitMQClient.DeleteUser(deviceName);
      PrimaryRabbitMQUserList.Remove(deviceName);
      TrafficControlRabbitMQClient.DeleteUser(deviceName);
      TrafficControlRabbitMQUserList.Remove(deviceName);
    }

    /// <summary>
    /// Queue name is "&lt;device&gt;-&lt;exchange&gt;". Read is reset to "^&lt;device&gt;.*" so the
    /// device can consume that queue, and configure and write are kept. The frame then carries the
    /// primary broker's host, port, virtual host and queue back to the device.
    /// </summary>
    private void SetupForListener(FrameFeature frameFeature, String exchangeName, String topicName)
    {
      String queueName = String.Format("{0}-{1}", frameFeature.DeviceName, exchangeName);
      SetupTopicQueue(queueName, topicName, exchangeName);
      Dictionary<String, String> primaryPermissions = PrimaryRabbitMQClient.GetPermissions(frameFeature.DeviceName, BotConfig.PrimaryBrokerVirtualHost);
      String configure = primaryPermissions["configure"];
      String write = primaryPermissions["write"];
      String read = String.Format("^{0}.*", frameFeature.DeviceName);
      PrimaryRabbitMQClient.SetPermissions(frameFeature.DeviceName, BotConfig.PrimaryBrokerVirtualHost, configure, write, read);

      frameFeature.QueueName = queueName;
      frameFeature.Hostname = BotConfig.PrimaryBrokerHostName;
      frameFeature.Port = BotConfig.PrimaryBrokerPort;
      frameFeature.VirtualHost = BotConfig.PrimaryBrokerVirtualHost;

      SendFrameFeature(frameFeature);
    }

    /// <summary>
    /// Adds "^&lt;exchange&gt;$" to the device's write pattern on the primary broker, unless it is
    /// already present.
    /// </summary>
    private void SetupForSender(FrameFeature frameFeature, String exchangeName, String topicName)
    {
      Dictionary<String, String> primaryPermissions = PrimaryRabbitMQClient.GetPermissions(frameFeature.DeviceName, BotConfig.PrimaryBrokerVirtualHost);
      String configure = primaryPermissions["configure"];
      String write;
      // The ^ and $ are escaped, so the check looks for the literal text "^Recipe$" inside the
      // stored pattern, not for a match against it.
      String exchangeMatcher = String.Format(@"\^{0}\$", exchangeName);
      if (!Regex.IsMatch(primaryPermissions["write"], exchangeMatcher))
      {
        // E.g. "" becomes "^Recipe$", "^A$" becomes "^A$|^Recipe$", and a pattern already holding
        // "^Recipe$" is left as is.
        if (primaryPermissions["write"] == "")
        {
          write = String.Format("^{0}$", exchangeName);
        }
        else
        {
          write = String.Format("{0}|^{1}$", primaryPermissions["write"], exchangeName);
        }
      }
      else
      {
        write = primaryPermissions["write"];
      }
      String read = primaryPermissions["read"];
      PrimaryRabbitMQClient.SetPermissions(frameFeature.DeviceName, BotConfig.PrimaryBrokerVirtualHost, configure, write, read);

      frameFeature.ExchangeName = exchangeName;
      frameFeature.Topic = topicName;
      frameFeature.Hostname = BotConfig.PrimaryBrokerHostName;
      frameFeature.Port = BotConfig.PrimaryBrokerPort;
      frameFeature.VirtualHost = BotConfig.PrimaryBrokerVirtualHost;

      SendFrameFeature(frameFeature);
    }

    /// <summary>
    /// Only the queue is deleted; the read pattern set by SetupForListener is left unchanged.
    /// </summary>
    private void CleanupForListener(FrameFeature frameFeature, String queueName)
    {
      DeleteQueue(queueName);

      SendFrameFeature(frameFeature);
    }

    /// <summary>
    /// Reverses SetupForSender by cutting "^&lt;name&gt;$" out of the write pattern.
    /// </summary>
    private void CleanupForSender(FrameFeature frameFeature, String featureName)
    {
      Dictionary<String, String> primaryPermissions = PrimaryRabbitMQClient.GetPermissions(frameFeature.DeviceName, BotConfig.PrimaryBrokerVirtualHost);
      String configure = primaryPermissions["configure"];
      String read = primaryPermissions["read"];

      String write = primaryPermissions["write"];

      // The optional leading pipe removes the separator along with the entry. E.g. removing B from
      // "^A$|^B$" gives "^A$". Removing A gives "|^B$", because no pipe precedes the first entry.
      String exchangeMatcher = String.Format(@"\|?\^{0}\$", featureName);
      Regex exchangeRegex = new Regex(exchangeMatcher);
      write = exchangeRegex.Replace(write, "");

      // Strips that leftover leading pipe, e.g. "|^B$" becomes "^B$". Otherwise the empty
      // alternative would match every exchange.
      exchangeMatcher = "^\\|";
      exchangeRegex = new Regex(exchangeMatcher);
      write = exchangeRegex.Replace(write, "");

      PrimaryRabbitMQClient.SetPermissions(frameFeature.DeviceName, BotConfig.PrimaryBrokerVirtualHost, configure, write, read);

      SendFrameFeature(frameFeature);
    }

    private void DeleteQueue(String queueName)
    {
      using (IConnection connection = FeatureConnectionFactory.CreateConnection())
      {
        using (IModel channel = connection.CreateModel())
        {
          // ifUnused and ifEmpty are both false, so the queue is removed even if it still has
          // consumers or messages.
          channel.QueueDelete(queueName, false, false);
          LOG.DebugFormat("Deleted queue: {0}", queueName);
          // Dropping the name lets a later SetupTopicQueue declare the queue again.
          if (CreatedQueues.Contains(queueName))
          {
            CreatedQueues.Remove(queueName);
          }
        }
      }
    }

    private void SendFrameFeature(FrameFeature frame)
    {
      // Matches the queue name and routing key set up by CreateDeviceTrafficControlQueue, so the
      // frame reaches the device's own queue.
      String destination = String.Format("{0}-trafficcontrol", frame.DeviceName);
      TrafficControlPublisher.AddToOutbox(frame, destination);
      LOG.DebugFormat("FrameFeature sent to: Destination: {0}, FrameFeature: {1}", destination, frame);
    }

    private void RepublishPowerOnEvent(String deviceName, FrameEventPowerOn powerOn)
    {
      // The device name from the received message is handed to the publisher along with the event.
      PowerMonitoringPublisher.AddToOutbox(powerOn, false, deviceName);
    }

    private void RepublishPowerOffEvent(String deviceName, FrameEventPowerOff powerOff)
    {
      PowerMonitoringPublisher.AddToOutbox(powerOff, false, deviceName);
    }

    /// <summary>
    /// The "as" casts give null when the runtime class does not fit EventType, and that null is
    /// passed on.
    /// </summary>
    private void HandleFrameEvent(FrameEvent eventFrame, String deviceName)
    {
      switch (eventFrame.EventType)
      {
        case EventType.PowerOn:
          FrameEventPowerOn powerOnFrame = eventFrame as FrameEventPowerOn;
          RepublishPowerOnEvent(deviceName, powerOnFrame);
          break;
        case EventType.PowerOff:
          FrameEventPowerOff powerOffFrame = eventFrame as FrameEventPowerOff;
          RepublishPowerOffEvent(deviceName, powerOffFrame);
          break;
        default:
          LOG.ErrorFormat("Received an event frame of an unexpected type. Discarding. [EventFrame: {0}]", eventFrame);
          break;
      }
    }

    private void ProcessFrameFeature(FrameFeature frameFeature)
    {
      if (!frameFeature.Active)
      {
        FeatureDisable(frameFeature);
      }
      else
      {
        FeatureEnable(frameFeature);
      }
    }

    /// <summary>
    /// When a device becomes active, its user is created before its queue. When it becomes
    /// inactive, its users are removed from both brokers and then "&lt;device&gt;-trafficcontrol"
    /// is deleted.
    /// </summary>
    private void ProcessFrameDevice(FrameDevice frameDevice)
    {
      if (frameDevice.Active)
      {
        CreateBrokerUser(frameDevice.DeviceName, frameDevice.Password);

        CreateDeviceTrafficControlQueue(frameDevice.DeviceName);
      }
      else
      {
        DeleteBrokerUser(frameDevice.DeviceName);
        String deviceQueue = String.Format("{0}-trafficcontrol", frameDevice.DeviceName);
        DeleteQueue(deviceQueue);
      }
    }

    /// <summary>
    /// Exchange and topic both default to the enum name. PowerMonitoring always takes the listener
    /// path with the configured topic, whatever the role. The Recipe types are only echoed back.
    /// Unknown gets no reply at all.
    /// </summary>
    private void FeatureEnable(FrameFeature frameFeature)
    {
      BotType featureType = frameFeature.FeatureType;
      String featureTypeName = Enum.GetName(typeof(BotType), featureType);
      BotRoleType roleType = frameFeature.FeatureRoleType;
      String exchangeName = featureTypeName;
      String topicName = featureTypeName;
      if (featureType == BotType.PowerMonitoring)
      {
        exchangeName = "PowerMonitoring";
        topicName = BotConfig.PowerMonitoringTopic;
        CreateTopicExchange(exchangeName);
        SetupForListener(frameFeature, exchangeName, topicName);
      }
      else if (featureType == BotType.RecipeMonitoringEventBot || featureType == BotType.RecipeStorageBot)
      {
        SendFrameFeature(frameFeature);
      }
      else if (featureType != BotType.Unknown)
      {
        CreateTopicExchange(exchangeName);
        switch (roleType)
        {
          case BotRoleType.Sending:
            SetupForSender(frameFeature, exchangeName, topicName);
            break;
          case BotRoleType.Listening:
            SetupForListener(frameFeature, exchangeName, topicName);
            break;
          default:
            LOG.DebugFormat("Unknown BotRoleType for: Device: {0}, Feature: {1}, BotRoleType: {2}", frameFeature.DeviceName, featureTypeName, roleType);
            break;
        }
      }
    }

    /// <summary>
    /// featureName "&lt;device&gt;-&lt;TypeName&gt;" equals the queue name SetupForListener built,
    /// since the exchange there was the type name. Sender cleanup gets the bare type name, which is
    /// the exchange in the write pattern.
    /// </summary>
    private void FeatureDisable(FrameFeature frameFeature)
    {
      BotType featureType = frameFeature.FeatureType;
      String featureTypeName = Enum.GetName(typeof(BotType), featureType);
      BotRoleType roleType = frameFeature.FeatureRoleType;

      String featureName = String.Format("{0}-{1}", frameFeature.DeviceName, featureTypeName);
      if (featureType == BotType.PowerMonitoring)
      {
        // Matches the queue built for power monitoring, whose exchange is always
        // "PowerMonitoring".
        featureName = String.Format("{0}-PowerMonitoring", frameFeature.DeviceName);
        CleanupForListener(frameFeature, featureName);
      }
      else if (featureType == BotType.RecipeMonitoringEventBot || featureType == BotType.RecipeStorageBot)
      {
        SendFrameFeature(frameFeature);
      }
      else if (featureType != BotType.Unknown)
      {
        switch (roleType)
        {
          case BotRoleType.Sending:
            CleanupForSender(frameFeature, featureTypeName);
            break;
          case BotRoleType.Listening:
            CleanupForListener(frameFeature, featureName);
            break;
          default:
            LOG.DebugFormat("Unknown BotRoleType for: Device: {0}, Feature: {1}, BotRoleType: {2}", frameFeature.DeviceName, featureTypeName, roleType);
            break;
        }
      }
    }

    /// <summary>
    /// Dispatches on frame.Type. deviceName is used only for events; feature and device frames
    /// carry the device name in their own body.
    /// </summary>
    private void OnFrameReceived(IModel channel, Frame frame, String deviceName)
    {
      LOG.DebugFormat("Processing frame from inbox. [Frame: {0}]", frame);
      Console.WriteLine("Processing frame from inbox. [Frame: {0}]", frame);
      switch (frame.Type)
      {
        case FrameType.Event:
          FrameEvent eventFrame = frame as FrameEvent;
          HandleFrameEvent(eventFrame, deviceName);
          break;
        case FrameType.Feature:
          FrameFeature featureFrame = frame as FrameFeature;
          ProcessFrameFeature(featureFrame);
          break;
        case FrameType.Device:
          FrameDevice deviceFrame = frame as FrameDevice;
          ProcessFrameDevice(deviceFrame);
          break;
        default:
          LOG.ErrorFormat("Received a frame of an unexpected type. Discarding. [Frame: {0}]", frame);
          break;
      }
    }

    /// <summary>
    /// Frames travel as UTF-8 JSON. OnSerialization is the inverse and is shared by both
    /// publishers.
    /// </summary>
    private Frame OnDeserialization(byte[] frameBytes)
    {
      String jsonReceived = Encoding.UTF8.GetString(frameBytes);
      return FrameHelper.FromJSON(jsonReceived);
    }

    private byte[] OnSerialization(Frame frame)
    {
      String json = FrameHelper.ToJSON(frame);
      return Encoding.UTF8.GetBytes(json);
    }

    /// <summary>
    /// Starts the subscription first, then the two publishers. On an exception the error is logged
    /// and rethrown, and agents already started stay running.
    /// </summary>
    public void Start()
    {
      FunctionLogger.Log(LOG, "FieldTrafficControllerBot.Start");
      try
      {
        TrafficControlSubscription.StartSubscription();
        TrafficControlPublisher.StartPublishing();
        PowerMonitoringPublisher.StartPublishing();
      }
      catch (Exception e)
      {
        LOG.Error("An unhandled exception occurred while starting the FieldTrafficControllerBot", e);
        throw;
      }
    }

    /// <summary>
    /// Stops in the same order as Start. On an exception the error is logged and rethrown, and
    /// agents later in the sequence are not stopped.
    /// </summary>
    public void Stop()
    {
      FunctionLogger.Log(LOG, "FieldTrafficControllerBot.Stop");
      try
      {
        TrafficControlSubscription.StopSubscription();
        TrafficControlPublisher.StopPublishing();
        PowerMonitoringPublisher.StopPublishing();
      }
      catch (Exception e)
      {
        LOG.Error("An unhandled exception occurred while stopping the FieldTrafficControllerBot", e);
        throw;
      }
    }
  }
}
