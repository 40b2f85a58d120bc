using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	public enum BotType
	{
		Unknown,
		/// <summary>
		/// The normal filetype server
		/// </summary>
		DFT,
		/// <summary>
		/// Web browser
		/// </summary>
		WebBrowser,
		/// <summary>
		/// VNC Terminal server window
		/// </summary>
		VNC,
		/// <summary>
		/// Web page Automation
		/// </summary>
		WebPage,
		/// <summary>
		/// Job web job
		/// </summary>
		Job,
		/// <summary>
		/// Tank Power Monitoring
		/// </summary>
		PowerMonitoring,
		/// <summary>
		/// Primary/Stand By Status
		/// </summary>
		DFTStatus,
		/// <summary>
		/// Tank Monitoring RTDR
		/// </summary>
		RTDR,
		Tank,
		PolygonData,
		RecipeMonitoringEventBot,
		RecipeStorageBot,
	}
}
