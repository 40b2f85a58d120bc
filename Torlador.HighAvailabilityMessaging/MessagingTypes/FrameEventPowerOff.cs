/*
 * Event frame with no payload beyond its event kind, marking a power-off.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
	public class FrameEventPowerOff : FrameEvent
	{
        public FrameEventPowerOff()
        {
            EventType = EventType.PowerOff;
        }
        public override string ToString()
        {
            // Formats the Type enum, so it prints "FrameType: Event" instead of the event kind.
            return String.Format("FrameType: {0}", Type);
        }
	}
}
