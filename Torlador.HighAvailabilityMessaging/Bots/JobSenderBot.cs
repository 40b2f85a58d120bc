/*
 * Publishes job control frames through a PublishingAgent and reports each sent job event back to
 * the caller. The constructor hooks the bot into the agent: OnSerialization turns frames into
 * UTF-8 JSON bytes. The agent's sent notifications pass through OnJobFrameSent to JobSentHandler,
 * while connect and disconnect are logged and forwarded. StartSendingJobs and StopSendingJobs
 * delegate to the agent. Each SendJob method builds one frame for a job ID and queues it in the
 * agent's outbox.
 */
using System;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.Config;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using log4net;
using System.Text;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class JobSenderBot
    {
        private static readonly ILog LOG = LogManager.GetLogger("JobSenderBot");

        public delegate void OnConnectDelegate(JobSenderBot sender);
        public delegate void OnDisconnectDelegate(JobSenderBot sender);
        /// <summary>
        /// Called with the frame cast to FrameEvent and the route that the agent passes to
        /// OnJobFrameSent.
        /// </summary>
        public delegate void OnJobSentDelegate(JobSenderBot caller, FrameEvent framejob, string route);

        public JobSenderBot(JobBotConfig botConfig, OnJobSentDelegate jobSentHandler, PublishingAgent jobPublisher, string jobRoutingKey)
        {
            FunctionLogger.Log(LOG, "JobSenderBot.ctor", jobPublisher, jobSentHandler, jobPublisher, jobRoutingKey);

            SetRequiredMembers(botConfig, jobSentHandler, jobPublisher, jobRoutingKey);
        }

        private JobBotConfig BotConfig { get; set; }
        private PublishingAgent JobPublisher { get; set; }
        private string JobRoutingKey { get; set; }
        public OnJobSentDelegate JobSentHandler { get; set; }
        public OnConnectDelegate OnConnectHandler { get; set; }
        public OnDisconnectDelegate OnDisconnectHandler { get; set; }

        /// <summary>
        /// Replaces the agent's sent, serialization, connect and disconnect handlers with this
        /// bot's callbacks, so the agent reports to this bot alone.
        /// </summary>
        private void SetRequiredMembers(JobBotConfig botConfig, OnJobSentDelegate jobSentHandler, PublishingAgent jobPublisher, string jobRoutingKey)
        {
            BotConfig = botConfig;
            
            JobPublisher = jobPublisher;
            JobPublisher.FrameSentHandler = OnJobFrameSent;
            JobPublisher.SerializationHandler = OnSerialization;
            JobPublisher.AutoConnection.ConnectHandler = OnConnect;
            JobPublisher.AutoConnection.DisconnectHandler = OnDisconnect;

            JobSentHandler = jobSentHandler;
            JobRoutingKey = jobRoutingKey;
        }

        #region Event Handling

        /// <summary>
        /// Non-event frames are skipped here without any logging, unlike the listener bots, so
        /// JobSentHandler only ever sees job events.
        /// </summary>
        private void OnJobFrameSent(Frame frame, string route)
        {
           if (frame.Type != FrameType.Event)
                return;

           FrameEvent frameJob = frame as FrameEvent;
           // JobSentHandler is public and may be null or swapped after construction; the null
           // check runs on every notification.
           if (JobSentHandler != null)
              JobSentHandler(this, frameJob, route);
        }

        /// <summary>
        /// Produces UTF-8 JSON bytes, the format that JobListenerBot.OnDeserialization decodes on
        /// the receiving side.
        /// </summary>
        private byte[] OnSerialization(Frame frame)
        {
            string json = FrameHelper.ToJSON(frame);
            return Encoding.UTF8.GetBytes(json);
        }

        #endregion

        #region Connection Handling

        /// <summary>
        /// Logs the connection target taken from the factory, then passes this bot to
        /// OnConnectHandler when one is set.
        /// </summary>
        private void OnConnect(AutoConnection sender)
        {
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
            if (OnConnectHandler != null)
                OnConnectHandler(this);
        }

        private void OnDisconnect(AutoConnection sender)
        {
            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);
            if (OnDisconnectHandler != null)
                OnDisconnectHandler(this);
        }

        #endregion

        #region Start/End Sending Jobs

        public void StartSendingJobs()
        {
            FunctionLogger.Log(LOG, "JobSenderBot.StartSendingJobs");
            // Logged and rethrown with a bare throw, so the caller sees the original exception.
            try
            {
                JobPublisher.StartPublishing();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while starting the JobSenderBot", e);
                throw;
            }
        }

        public void StopSendingJobs()
        {
            FunctionLogger.Log(LOG, "JobSenderBot.StopSendingJobs");
            try
            {
                JobPublisher.StopPublishing();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while stopping the JobSenderBot", e);
                throw;
            }
        }

        #endregion

        #region Send Jobs

        /// <summary>
        /// Each SendJob method only builds one frame for the given job ID and adds it to the
        /// outbox. A successful send is reported separately through OnJobFrameSent and
        /// JobSentHandler, not by this method returning.
        /// </summary>
        public void SendJobStart(Guid jobID)
        {
            FunctionLogger.Log(LOG, "JobSenderBot.SendJobStart");
            
            FrameEventJobStart jobStart = new FrameEventJobStart(jobID);

            JobPublisher.AddToOutbox(jobStart);
        }

        /// <summary>
        /// Follows the same pattern as SendJobStart, but queues a pause frame for the job.
        /// </summary>
        public void SendJobPause(Guid jobID)
        {
            FunctionLogger.Log(LOG, "JobSenderBot.SendJobPause");

            FrameEventJobPause framePause = new FrameEventJobPause(jobID);

            JobPublisher.AddToOutbox(framePause);
        }

        public void SendJobResume(Guid jobID)
        {
            FunctionLogger.Log(LOG, "JobSenderBot.SendJobResume");

            FrameEventJobResume frameResume = new FrameEventJobResume(jobID);

            JobPublisher.AddToOutbox(frameResume);
        }

        public void SendJobStop(Guid jobID)
        {
            FunctionLogger.Log(LOG, "JobSenderBot.SendJobStop");

            FrameEventJobStop frameStop = new FrameEventJobStop(jobID);

            JobPublisher.AddToOutbox(frameStop);
        }

        #endregion


    }
}
