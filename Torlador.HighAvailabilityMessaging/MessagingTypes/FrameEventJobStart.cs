/*
 * Event frame marking the start of the job identified by a Guid.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventJobStart : FrameEvent
    {
        private Guid jobID;

        public Guid JobID
        {
            get { return this.jobID; }
            set { this.jobID = value; }
        }

        public FrameEventJobStart()
        {
            EventType = EventType.JobStart;
        }

        /// <summary>
        /// Leaves Type as Event from the base constructor and sets the job id along with the event
        /// kind.
        /// </summary>
        public FrameEventJobStart(Guid jobID)
        {
            JobID = jobID;
            EventType = EventType.JobStart;
        }
        public override string ToString()
        {
            // Prints only the job id, not the base's fixed text or the event kind.
            return String.Format("JobID: {0}", JobID);
        }
    }
}
