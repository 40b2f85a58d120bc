/*
 * Event frame naming a file to open, selected in FrameHelper.FromJSON by EventType.OpenFile.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    public class FrameEventOpenFile : FrameEvent
    {
        public FrameEventOpenFile()
        {
            EventType = EventType.OpenFile;
        }

        public FrameEventOpenFile(string fileName)
        {
            EventType = EventType.OpenFile;
            FileName = fileName;
        }

        public string FileName { get; set; }

        public override string ToString()
        {
            // Names the FrameType, which is Event for every instance, rather than the EventType,
            // so the output reads "FrameType: Event, FileName: …".
            return String.Format("FrameType: {0}, FileName: {1}", System.Enum.GetName(typeof(FrameType), this.Type), this.FileName);
        }
    }
}
