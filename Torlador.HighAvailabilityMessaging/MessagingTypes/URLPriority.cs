/*
 * Ranks priority from High to Low; Unknown, listed first, is the zero default.
 */
namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	public enum URLPriority
	{
		Unknown,
		High,
		Medium,
		Low
	}
}
