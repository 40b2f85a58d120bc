/*
 * Event frame asking for, or reporting, the resumption of the job identified by a Guid.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventJobResume : FrameEvent
    {
        private Guid jobID;

        public Guid JobID
        {
            get { return this.jobID; }
            set { this.jobID = value; }
        }

        public FrameEventJobResume()
        {
            EventType = EventType.JobResume;
        }

        /// <summary>
        /// JobID is set before EventType; the order doesn't matter, since neither setter depends on
        /// the other.
        /// </summary>
        public FrameEventJobResume(Guid jobID)
        {
            JobID = jobID;
            EventType = EventType.JobResume;
        }
        public override string ToString()
        {
            // Prints only the job id and skips the base text, e.g. "JobID: 00000000-..." for an
            // unset Guid.
            return String.Format("JobID: {0}", JobID);
        }
    }
}
