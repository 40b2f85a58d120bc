using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    public class FrameSample : Frame
	{
        public FrameSample()
		{
			Type = FrameType.Sample;
        }

		public SampleType SampleType { get; set; }

		public override string ToString()
		{
			string retStr			= string.Format("Frame Sample Base Class!");
			return retStr;
		}

	}
}
