/*
 * Frame carrying one chunk of a file transfer: the transfer id, the byte offset of the chunk, the
 * raw payload, the file name, the total file size and a checksum. It is tagged FrameType.FilePart
 * so FrameHelper.FromJSON reads it back as this class.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
	//<FrameFilePart><TransferId>Guid</TransferId> <Offset>0</Offset> <Payload>~binary data as ascii text~</Payload><FileName>demo.doc</FileName> <FileSize>1024</FileSize><CheckSum>401023</CheckSum></FrameFilePart>

    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameFilePart : Frame
    {
        private Guid transferId;
        private string fileName;
        /// <summary>
        /// Position of this chunk in the file; nothing here checks it against fileSize.
        /// </summary>
        private long offset;
        /// <summary>
        /// XmlSerializer writes a byte array as base64 text, so the payload survives the XML form
        /// as a single element.
        /// </summary>
        private byte[] payload;
        private long fileSize;
        /// <summary>
        /// Stored and printed only; no code here computes or checks it against the payload.
        /// </summary>
        private uint checkSum;

        public FrameFilePart()
        {
            Type = FrameType.FilePart;
        }

        /// <summary>
        /// The payload comes before the file name and size in the argument list, unlike the field
        /// order above.
        /// </summary>
        public FrameFilePart(Guid transferId, long offset, byte[] payload, string fileName, long fileSize, uint checkSum)
        {
            Type = FrameType.FilePart;
            this.transferId = transferId;
            this.offset = offset;
            // Keeps the caller's array reference, so later changes to that array show through
            // Payload.
            this.payload = payload;
            this.fileSize = fileSize;
            this.fileName = fileName;
            this.checkSum = checkSum;

        }

        public override string ToString()
        {
			// Leaves out the payload bytes so log lines stay short; the checksum is printed under
			// the label FileCheckSum.
			return String.Format("Frame.Type: {0}, TransferId: {1}, Offset: {2}, FileName: {3}, FileSize: {4}, FileCheckSum: {5}", Enum.GetName(typeof(FrameType), Type), transferId, offset, fileName, fileSize, checkSum);
        }

        public Guid TransferId
        {
            get { return this.transferId; }
            set { this.transferId = value; }
        }

        public string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        public long Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        public byte[] Payload
        {
            get { return this.payload; }
            set { this.payload = value; }
        }

        public long FileSize
        {
            get { return this.fileSize; }
            set { this.fileSize = value; }
        }

        public uint CheckSum
        {
            get { return this.checkSum; }
            set { this.checkSum = value; }
        }
    }
}
