/*
 * Event frame reporting progress on sending part of a file. It mirrors the received-part event,
 * with a destination in place of a sender and SentSize in place of ReceivedSize.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventFilePartSent : FrameEvent
    {
        public FrameEventFilePartSent()
        {
            EventType = EventType.FilePartSent;
        }

        /// <summary>
        /// The arguments are destination before file size and sent size. The assignments run in a
        /// different order, but each field gets its matching parameter.
        /// </summary>
        public FrameEventFilePartSent(Guid transferId, string fileName, string destination, long fileSize, long sentSize, string statusMessage)
        {
            EventType = EventType.FilePartSent;
            SentSize = sentSize;
            Destination = destination;
            TransferId = transferId;
            FileName = fileName;
            FileSize = fileSize;
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// Not checked against FileSize; a value above it is kept and printed as is.
        /// </summary>
        public long SentSize { get; set; }
        public string Destination { get; set; }
        public Guid TransferId { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string StatusMessage { get; set; }

        public override string ToString()
        {
            // Output begins with the base's fixed text and lists SentSize first, ahead of the
            // identifying fields.
            return string.Format("{0}, SentSize: {1}, Destination: {2}, TransferId: {3}, FileName: {4}, FileSize: {5}, StatusMessage: {6}",
                base.ToString(),
                this.SentSize,
                this.Destination,
                this.TransferId,
                this.FileName,
                this.FileSize,
                this.StatusMessage);
        }
    }
}
