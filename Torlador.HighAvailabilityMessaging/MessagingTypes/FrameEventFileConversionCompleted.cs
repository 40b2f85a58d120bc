/*
 * Event frame reporting that conversion of a file finished, with the file's id, name and type.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventFileConversionCompleted : FrameEvent
    {
        public FrameEventFileConversionCompleted()
        {
            EventType = EventType.FileConversionCompleted;
        }

        /// <summary>
        /// The base constructors run first, so Type is already Event when EventType is set here.
        /// </summary>
        public FrameEventFileConversionCompleted(long fileId, string fileName, string fileType)
        {
            EventType = EventType.FileConversionCompleted;
            FileId = fileId;
            FileName = fileName;
            FileType = fileType;
        }

        public long FileId { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }

        public override string ToString()
        {
            // Prefixed with the fixed base text, e.g. "Frame Event Base Class!: FileId: 7,
            // FileName: a.doc, FileType: pdf".
            return string.Format("{0}: FileId: {1}, FileName: {2}, FileType: {3}",
                                    base.ToString(),
                                    this.FileId,
                                    this.FileName,
                                    this.FileType);
        }
    }
}
