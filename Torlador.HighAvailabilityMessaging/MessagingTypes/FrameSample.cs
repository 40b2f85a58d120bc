/*
 * Base for sample frames: it sets Type to Sample, and its SampleType picks the subclass in
 * FrameHelper.FromJSON, where Tank becomes FrameSampleTank and any other value stays FrameSample.
 */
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
			return "Frame Sample Base Class!";
		}

	}
}
