/*
 * Base class of every message frame. It stamps its creation time in UTC and carries the Type tag
 * that each subclass sets in its constructor, which FrameHelper reads to pick the concrete class.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    [XmlInclude(typeof(FrameEvent))]
	[XmlInclude(typeof(FrameFilePart))]
    [XmlInclude(typeof(FrameFeature))]
    [XmlInclude(typeof(FrameDevice))]
	[XmlInclude(typeof(FramePolygonData))]
	public class Frame
    {
		/// <summary>
		/// Public field rather than property; FrameHelper.FromJSON switches on it, so a frame whose
		/// Type doesn't match its class is read back as the wrong type.
		/// </summary>
		public FrameType Type;

		public Frame()
		{
			Originated = DateTime.UtcNow;
		}

		public DateTime Originated { get; set; }

		public override string ToString()
		{
			return "Frame Base Class!";
		}
 	}
}
