/*
 * Event frame reporting that a whole file was received in a transfer. It carries the sender,
 * transfer id, file name, size and a status text, but no received-size counter, unlike the part
 * event.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventFileReceived : FrameEvent
    {
        public FrameEventFileReceived()
        {
            EventType = EventType.FileReceived;
        }

        /// <summary>
        /// Base constructors have already set Type to Event, so only the event kind and payload
        /// fields are filled here.
        /// </summary>
        public FrameEventFileReceived(Guid transferId, string fileName, string sender, long fileSize, string statusMessage)
        {
            EventType = EventType.FileReceived;
            Sender = sender;
            TransferId = transferId;
            FileName = fileName;
            FileSize = fileSize;
            StatusMessage = statusMessage;
        }

        public string Sender { get; set; }
        public Guid TransferId { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string StatusMessage { get; set; }

        public override string ToString()
        {
            // Prefixed by the fixed base text; TransferId prints in the Guid's default hyphenated
            // form.
            return string.Format("{0}, Sender: {1}, TransferId: {2}, FileName: {3}, FileSize: {4}, StatusMessage: {5}",
                base.ToString(),
                this.Sender,
                this.TransferId,
                this.FileName,
                this.FileSize,
                this.StatusMessage);
        }
    }
}
