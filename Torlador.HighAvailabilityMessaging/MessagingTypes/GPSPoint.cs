/*
 * Latitude and longitude pair of floats used for the corners and reference point of a polygon
 * frame.
 */
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    public class GPSPoint
    {
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to build instances when reading
		/// XML.
		/// </summary>
		public GPSPoint() { }

		public GPSPoint(float latitude, float longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public float Latitude { get; set; }
		public float Longitude { get; set; }

		public override string ToString()
		{
			// Numbers are formatted with the current culture, so the decimal separator can differ
			// between machines.
			return string.Format("Latitude: {0}, Longitude: {1}", Latitude, Longitude);
		}
	}
}
