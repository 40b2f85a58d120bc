namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	public enum FrameType
	{
		Unknown,
		/// <summary>
		/// A message containing some data
		/// </summary>
		FilePart,
		/// <summary>
		/// A message containing information about the environment
		/// </summary>
		Feature,
		/// <summary>
		/// A message containing an event
		/// </summary>
		Event,
		/// <summary>
		/// A message containing device data
		/// </summary>
		Device,
		/// <summary>
		/// A message containing polygon data
		/// </summary>
		PolygonData,
		/// <summary>
		/// A message containing measurement data
		/// </summary>
		Sample
	}
}
