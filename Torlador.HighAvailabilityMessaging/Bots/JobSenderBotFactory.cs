using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using log4net;
using Torlador.HighAvailabilityMessaging.Utilities;
using Torlador.HighAvailabilityMessaging.Agents;

namespace Torlador.HighAvailabilityMessaging.Bots
{
	/// <summary>
	/// This is a static helper class for creating the JobSenderBot.
	/// 
	/// Example:
	/// 	JobSenderBot listener = JobSenderBotFactory.Create();
	///		listener.Start();
	/// </summary>
	public static class JobSenderBotFactory
	{
		private static readonly ILog LOG = LogManager.GetLogger("JobSenderBot");

		/// <summary>
		/// Creates a job sender bot.
		/// </summary>
		/// <returns>A blank class. It has nothing hooked up.</returns>
		public static JobSenderBot Create(JobBotConfig botConfig, FrameFeature frameFeature, 
			JobSenderBot.OnJobSentDelegate jobSentHandler,
			string deviceID, string password, AutoConnection.MaxConnectionAttemptsReachedDelegate maxConnectionAttemptsReachedHandler)
		{
			FunctionLogger.Log(LOG, "JobSenderBotFactory.Create", botConfig, frameFeature, jobSentHandler, deviceID, "********", maxConnectionAttemptsReachedHandler);

			// JobSenderBot is talking to ED right now, this is basically a point to point connection.
			AutoConnection primaryConnection = ConnectionHelpers.CreateAutoConnection(frameFeature.Hostname, deviceID, password, frameFeature.Port,
				frameFeature.VirtualHost, botConfig.PrimaryMaxConnectionAttempts, botConfig.PrimaryReconnectDelay);
			primaryConnection.MaxConnectionAttemptsReachedHandler = maxConnectionAttemptsReachedHandler;
			PublishingAgent publisher = new PublishingAgent(primaryConnection, frameFeature.ExchangeName, deviceID, LOG, frameFeature.Topic);

			return new JobSenderBot(botConfig, jobSentHandler, publisher, frameFeature.Topic);
		}
	}
}
