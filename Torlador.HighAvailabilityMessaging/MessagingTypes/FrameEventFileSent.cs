/*
 * Event frame reporting that a whole file was sent to a destination. It carries the transfer id,
 * file name, size and a status text, and has no partial-size counter.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	 //<FrameEvent> <EventType>0</EventType> <Destination>Nereid.3</Destination> <TransferId>Guid</TransferId> <FileName>MyDocument.txt</FileName> <FileSize>1024</FileSize> <StatusMessage>All set</StatusMessage> </FrameEvent>

    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventFileSent : FrameEvent
    {
        public FrameEventFileSent()
        {
            EventType = EventType.FileSent;
        }

        /// <summary>
        /// The parameter order is transfer id, name, destination, size, status. The destination is
        /// assigned first, but each field receives its own argument.
        /// </summary>
        public FrameEventFileSent(Guid transferId, string fileName, string destination, long fileSize, string statusMessage)
        {
            EventType = EventType.FileSent;
            Destination = destination;
            TransferId = transferId;
            FileName = fileName;
            FileSize = fileSize;
            StatusMessage = statusMessage;
        }

        public string Destination { get; set; }
        public Guid TransferId { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string StatusMessage { get; set; }

        public override string ToString()
        {
            // Starts with the fixed base text, then Destination first among the payload fields.
            return string.Format("{0}, Destination: {1}, TransferId: {2}, FileName: {3}, FileSize: {4}, StatusMessage: {5}",
                base.ToString(),
                this.Destination,
                this.TransferId,
                this.FileName,
                this.FileSize,
                this.StatusMessage);
        }
    }
}
