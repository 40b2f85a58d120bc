/*
 * Device frame holding a device name, password and active flag, tagged FrameType.Device so
 * FrameHelper.FromJSON reads it back as this class.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    //<FrameDevice> <DeviceName>string</DeviceName> <Password>string</Password> <Active>bool</Active> </FrameDevice>

    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameDevice : Frame
    {
        public string DeviceName { get; set; }
        public string Password { get; set; }
		public bool Active { get; set; }

        public FrameDevice()
        {
            Type = FrameType.Device;
        }

        /// <summary>
        /// With only a name, the device is marked inactive. The two-argument constructor below
        /// marks it active.
        /// </summary>
        public FrameDevice(string deviceName)
        {
            Type = FrameType.Device;
            DeviceName = deviceName;
            // Redundant with the bool default, but it states the inactive case explicitly.
            Active = false;
        }


        public FrameDevice(string deviceName, string password)
        {
            Type = FrameType.Device;
            DeviceName = deviceName;
            Password = password;
            Active = true;
        }

        public override string ToString()
        {
            // The password value is not printed: a fixed mask takes its place, so log text built
            // from ToString leaves it out.
            return String.Format("FrameType: {0}, DeviceName: {1}, Password: {2}, Active: {3}", Enum.GetName(typeof(FrameType), Type), DeviceName, "********", Active);
        }
    }
}
