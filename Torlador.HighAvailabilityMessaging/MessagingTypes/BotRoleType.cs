using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	public enum BotRoleType
	{
		/// <summary>
		/// Unknown bot role
		/// </summary>
		Unknown,
		/// <summary>
		/// The default bot type
		/// </summary>
		Default,
		/// <summary>
		/// The sending bot type
		/// </summary>
		Sending,
		/// <summary>
		/// The listening bot type
		/// </summary>
		Listening,
	}
}
