/*
 * Base for event frames. It sets Type to Event, and its EventType selects which subclass
 * FrameHelper.FromJSON builds in its second switch. The XmlInclude list names the event subclasses
 * for XmlSerializer, so they can be written and read under the shared root element.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    [XmlInclude(typeof(FrameEventFileSent))]
    [XmlInclude(typeof(FrameEventFilePartSent))]
    [XmlInclude(typeof(FrameEventFileReceived))]
    [XmlInclude(typeof(FrameEventFilePartReceived))]
    [XmlInclude(typeof(FrameEventJobStart))]
    [XmlInclude(typeof(FrameEventJobPause))]
    [XmlInclude(typeof(FrameEventJobResume))]
    [XmlInclude(typeof(FrameEventJobStop))]
    [XmlInclude(typeof(FrameEventWebPage))]
	[XmlInclude(typeof(FrameEventPowerOff))]
	[XmlInclude(typeof(FrameEventPowerOn))]
    [XmlInclude(typeof(FrameEventFileConversionStarted))]
    [XmlInclude(typeof(FrameEventFileConversionCompleted))]
	public class FrameEvent : Frame
	{
		public FrameEvent()
		{
			Type = FrameType.Event;
		}

		/// <summary>
		/// Stays at the enum default until a subclass constructor or a deserializer sets it.
		/// </summary>
		private EventType eventType;

		public EventType EventType
		{
			get { return this.eventType; }
			set { this.eventType = value; }
		}

		public override string ToString()
		{
			return "Frame Event Base Class!";
		}
    }
}
