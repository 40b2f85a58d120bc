/*
 * Event frame marking that the job identified by a Guid has stopped.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventJobStop : FrameEvent
    {
        private Guid jobID;

        public Guid JobID
        {
            get { return this.jobID; }
            set { this.jobID = value; }
        }

        public FrameEventJobStop()
        {
            EventType = EventType.JobStop;
        }

        /// <summary>
        /// The base constructors set Type to Event first; this sets the job id and the event kind.
        /// </summary>
        public FrameEventJobStop(Guid jobID)
        {
            JobID = jobID;
            EventType = EventType.JobStop;
        }

        public override string ToString()
        {
            // Prints only "JobID: " followed by the Guid, leaving out the base text and event
            // kind.
            return String.Format("JobID: {0}", JobID);
        }
    }
}
