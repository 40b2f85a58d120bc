/*
 * Frame carrying one polygon of GPS points with rate, course, speed, altitude, product and polygon
 * numbers, tagged FrameType.PolygonData so FrameHelper.FromJSON reads it back as this class.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	//This is a wrapper class which holds four GPS points(vertices), a 
	//reference point, the Actual Rate, Target Rate, Cog, Sog, Altitude,
	//ProductNumber, and Polygon ID number.
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
	public class FramePolygonData : Frame
	{
		public FramePolygonData()
		{
			// Qualified with the namespace segment, but this is the same FrameType enum the other
			// frames use.
			Type = MessagingTypes.FrameType.PolygonData;
		}

		/// <summary>
		/// Every value is taken as given. There are no range checks on the points or rates, and
		/// null GPSPoint arguments are stored as null.
		/// </summary>
		public FramePolygonData(GPSPoint vertices0, GPSPoint vertices1, GPSPoint vertices2, GPSPoint vertices3, GPSPoint referencePoint, float actualRate, float targetRate, float cog, float sog, float altitude, int productNumber, int polygonID)
		{
			Type = MessagingTypes.FrameType.PolygonData;

			Vertices0 = vertices0;
			Vertices1 = vertices1;
			Vertices2 = vertices2;
			Vertices3 = vertices3;
			ReferencePoint = referencePoint;
			ActualRate = actualRate;
			TargetRate = targetRate;
			Cog = cog;
			Sog = sog;
			Altitude = altitude;
			ProductNumber = productNumber;
			PolygonID = polygonID;
		}

		#region Properties

		/// <summary>
		/// The four corners are separate properties rather than an array, so each serializes as its
		/// own element or member with a fixed name.
		/// </summary>
		public GPSPoint Vertices0 { get; set; }
		public GPSPoint Vertices1 { get; set; }
		public GPSPoint Vertices2 { get; set; }
		public GPSPoint Vertices3 { get; set; }
		public GPSPoint ReferencePoint { get; set; }
		public float ActualRate { get; set; }
		public float TargetRate { get; set; }
		public float Cog { get; set; }
		public float Sog { get; set; }
		public float Altitude { get; set; }
		public int ProductNumber { get; set; }
		public int PolygonID { get; set; }

		#endregion

		public override String ToString()
		{
			// Returns an empty string, so a Message holding this frame prints "Frame: ,
			// Destination: …" with nothing for the frame.
			return string.Empty;
		}
	}
}
