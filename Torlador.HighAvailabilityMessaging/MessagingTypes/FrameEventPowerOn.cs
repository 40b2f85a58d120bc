using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	[Serializable]
	[XmlRoot( Namespace = "http://schemas.taltezo.com/TorladorMessage/2010", IsNullable = false, ElementName = "TorladorMessage" )]
	public class FrameEventPowerOn : FrameEvent
	{
		public FrameEventPowerOn()
		{
			EventType = EventType.PowerOn;
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		public override string ToString()
		{
			return string.Format( "FrameType: {0}", Enum.GetName( typeof( FrameType ), Type ) );
		}
	}
}
