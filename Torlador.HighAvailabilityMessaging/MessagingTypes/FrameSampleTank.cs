/*
 * Sample frame reporting a tank's current volume, maximum volume and rate. It is selected in
 * FrameHelper.FromJSON when SampleType is Tank.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	public class FrameSampleTank : FrameSample
	{
		/// <summary>
		/// The base constructor sets Type to Sample first; this adds the Tank sample kind and the
		/// readings, which are stored without bounds checks.
		/// </summary>
		public FrameSampleTank(float currentVolume, float maxVolume, float rate)
		{
			SampleType = SampleType.Tank;

			CurrentVolume = currentVolume;
			MaxVolume = maxVolume;
			Rate = rate;
		}

		public float CurrentVolume { get; set; }
		public float MaxVolume { get; set; }
		public float Rate { get; set; }

		public override string ToString()
		{
			// Names the FrameType, which is Sample, not the sample kind, e.g. "FrameType: Sample,
			// CurrentVolume: 40, MaxVolume: 100, Rate: 2".
			return String.Format("FrameType: {0}, CurrentVolume: {1}, MaxVolume: {2}, Rate: {3}", Enum.GetName(typeof(FrameType), Type), CurrentVolume, MaxVolume, Rate);
		}
	}
}
