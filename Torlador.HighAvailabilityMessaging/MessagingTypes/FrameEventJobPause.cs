using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	[Serializable]
	[XmlRoot( Namespace = "http://schemas.taltezo.com/TorladorMessage/2010", IsNullable = false, ElementName = "TorladorMessage" )]
	public class FrameEventJobPause : FrameEvent
	{
		#region Private Member Variables
		
		private Guid jobID;

		#endregion
		
		#region Public Properties

		/// <summary>
		/// Gets or sets the ID of the job.
		/// </summary>
		/// <value>The job ID.</value>
		public Guid JobID
		{
			get { return jobID; }
			set { jobID = value; }
		}

		#endregion

		public FrameEventJobPause()
		{
			EventType = EventType.JobPause;
		}

		/// <param name="jobID">The job ID.</param>
		public FrameEventJobPause( Guid jobID )
		{
			JobID = jobID;
			EventType = EventType.JobPause;
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		public override string ToString()
		{
			return string.Format( "JobID: {0}", JobID );
		}
	}
}
