/*
 * Feature frame that ties a device name to a bot type and role, plus connection details: host,
 * port, virtual host, and exchange, topic and queue names. It is tagged FrameType.Feature so
 * FrameHelper.FromJSON reads it back as this class.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameFeature : Frame
    {
        public string DeviceName { get; set; }
        public BotType FeatureType { get; set; }
        public BotRoleType FeatureRoleType { get; set; }
        public string ExchangeName { get; set; }
        public string Topic { get; set; }
        public string QueueName { get; set; }
        public bool Active { get; set; }
        public string Hostname { get; set; }
        public int Port { get; set; }
        public string VirtualHost { get; set; }

        /// <summary>
        /// Defaults to active, unlike the device frame's name-only constructor, so a deserialized
        /// feature with no Active value stays active.
        /// </summary>
        public FrameFeature()
        {
            Type = FrameType.Feature;
            Active = true;
        }

        /// <summary>
        /// ExchangeName, Topic and QueueName are not parameters and stay null when this constructor
        /// is used; callers set them through the properties.
        /// </summary>
        public FrameFeature(string deviceName, BotType featureType, BotRoleType featureRoleType, string hostname, int port, string virtualHost, bool active)
        {
            Type = FrameType.Feature;
            DeviceName = deviceName;
            FeatureType = featureType;
            FeatureRoleType = featureRoleType;
            Active = active;
            Hostname = hostname;
            Port = port;
            VirtualHost = virtualHost;
        }

        public override string ToString()
        {
            // Prints every field in declaration order, including the null routing names, which
            // format as empty text, e.g. "ExchangeName: , Topic: , QueueName: ".
            return String.Format("FrameType: {0}, DeviceName: {1}, BotType: {2}, BotRoleType: {3}, ExchangeName: {4}, Topic: {5}, QueueName: {6}, Active: {7}, Hostname: {8}, Port: {9}, VirtualHost: {10}",
                Enum.GetName(typeof(FrameType), Type),
                DeviceName,
                FeatureType,
                FeatureRoleType,
                ExchangeName,
                Topic,
                QueueName,
                Active,
                Hostname,
                Port,
                VirtualHost);
        }
    }
}
