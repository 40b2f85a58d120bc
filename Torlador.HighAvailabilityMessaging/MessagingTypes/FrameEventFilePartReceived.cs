/*
 * Event frame reporting progress on receiving part of a file in a transfer. It names the sender,
 * transfer id, file name, total size, received size and a status text.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventFilePartReceived : FrameEvent
    {
        public FrameEventFilePartReceived()
        {
            EventType = EventType.FilePartReceived;
        }

        /// <summary>
        /// The parameter order (transfer id, name, sender, file size, received size, status)
        /// differs from the assignment order below. Callers must follow the parameter list.
        /// </summary>
        public FrameEventFilePartReceived(Guid transferId, string fileName, string sender, long fileSize, long receivedSize, string statusMessage)
        {
            EventType = EventType.FilePartReceived;
            ReceivedSize = receivedSize;
            Sender = sender;
            TransferId = transferId;
            FileName = fileName;
            FileSize = fileSize;
            StatusMessage = statusMessage;
        }

        public string Sender { get; set; }
        /// <summary>
        /// Nothing here checks it against FileSize; both values are carried and printed exactly as
        /// given.
        /// </summary>
        public long ReceivedSize { get; set; }
        public Guid TransferId { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string StatusMessage { get; set; }

        public override string ToString()
        {
            // Starts with the base's fixed text, then ReceivedSize before Sender, so the fields
            // appear in a different order from the constructor's parameters.
            return string.Format("{0}, ReceivedSize: {1}, Sender: {2}, TransferId: {3}, FileName: {4}, FileSize: {5}, StatusMessage: {6}",
                base.ToString(),
                this.ReceivedSize,
                this.Sender,
                this.TransferId,
                this.FileName,
                this.FileSize,
                this.StatusMessage);
        }
    }
}
