namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	public enum SampleType
	{
		/// <summary>
		/// A tank level measurement
		/// </summary>
		Tank
	}
}
