namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	/// <summary>
	/// Event type
	/// </summary>
	public enum EventType
	{
		/// <summary>
		/// Starts a job
		/// </summary>
		JobStart,
		/// <summary>
		/// Pauses a job, can be resumed
		/// </summary>
		JobPause,
		/// <summary>
		/// Resumes a job from a paused state
		/// </summary>
		JobResume,
		/// <summary>
		/// Stops a job indefinitely
		/// </summary>
		JobStop,
		/// <summary>
		/// Powers a device on
		/// </summary>
		PowerOn,
		/// <summary>
		/// Powers a device off
		/// </summary>
		PowerOff,
		/// <summary>
		/// A very small chunk of a file
		/// </summary>
		FilePartSent,
		/// <summary>
		/// An acknowledgment that a FilePart was received
		/// </summary>
		FilePartReceived,
		/// <summary>
		/// event driven file transfer notification
		/// </summary>
		FileReceived,
		/// <summary>
		/// File send event
		/// </summary>
		FileSent,
		/// <summary>
		/// Web Page URL
		/// </summary>
		WebPage,
		/// <summary>
		/// File conversion started
		/// </summary>
		FileConversionStarted,
		/// <summary>
		/// File conversion completed
		/// </summary>
		FileConversionCompleted,
		/// <summary>
		/// Open File event
		/// </summary>
		OpenFile
	}
}
