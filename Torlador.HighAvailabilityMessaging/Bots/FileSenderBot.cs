using log4net;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    using Exceptions;

    public class FileSenderBot
    {
        private static readonly ILog LOG = LogManager.GetLogger("FileSenderBot");

        #region Delegates
        public delegate void OnFileSentDelegate(FileSenderBot sender, Guid transferId, string fileName, string destination, long fileSize);

        public delegate void OnPartSentDelegate(FileSenderBot sender, FrameFilePart filePart, string destination, List<long> deliveredOffsets);

        public delegate void OnConnectDelegate(FileSenderBot sender);

        public delegate void OnDisconnectDelegate(FileSenderBot sender);
        #endregion

        #region Private Members
        private OnDisconnectDelegate disconnectHandler = null;
        private OnConnectDelegate connectHandler = null;
        private OnPartSentDelegate partSentHandler = null;
        private OnFileSentDelegate fileSentHandler = null;
        private PublishingAgent publisher;
        #endregion

        #region Constructors
        public FileSenderBot(FileTransfer.FileSenderBotConfig config, PublishingAgent publisher, OnFileSentDelegate fileSentHandler)
        {
            FunctionLogger.Log(LOG, "FileSenderBot.ctor", config, publisher, fileSentHandler);
            SetRequiredMembers(config, publisher, fileSentHandler);
        }
        public FileSenderBot(FileTransfer.FileSenderBotConfig config, PublishingAgent publisher, OnFileSentDelegate fileSentHandler, OnPartSentDelegate fileFrameSentHandler)
        {
            FunctionLogger.Log(LOG, "FileSenderBot.ctor", config, publisher, fileSentHandler, fileFrameSentHandler);
            SetRequiredMembers(config, publisher, fileSentHandler);
            partSentHandler = fileFrameSentHandler;
        }
        public FileSenderBot(FileTransfer.FileSenderBotConfig config, PublishingAgent publisher, OnFileSentDelegate fileSentHandler, OnPartSentDelegate fileFrameSentHandler, OnConnectDelegate connectHandler, OnDisconnectDelegate disconnectHandler)
        {
            FunctionLogger.Log(LOG, "FileSenderBot.ctor", config, publisher, fileSentHandler, fileFrameSentHandler, connectHandler, disconnectHandler);
            SetRequiredMembers(config, publisher, fileSentHandler);
            partSentHandler = fileFrameSentHandler;
            this.connectHandler = connectHandler;
            this.disconnectHandler = disconnectHandler;
        }
        #endregion

        #region Public Members
        /// <summary>
        /// A delegate that will be called whenever the bot disconnects from the broker.
        /// </summary>
        public OnDisconnectDelegate DisconnectHandler
        {
            get { return disconnectHandler; }
            set { disconnectHandler = value; }
        }
        /// <summary>
        /// A delegate that will be called whenever the bot connects to the broker.
        /// </summary>
        public OnConnectDelegate ConnectHandler
        {
            get { return connectHandler; }
            set { connectHandler = value; }
        }
        /// <summary>
        /// A delegate that will be called whenever a part of a file is sent to any destination.
        /// <para>
        /// The delegate gives you the FileSenderBot of which the file was sent with, and for each part that was sent, it gives the Frame that was sent, the Destination that the part was sent to, and the list of offsets the Destination has already received.
        /// </para>
        /// </summary>
        public OnPartSentDelegate PartSentHandler
        {
            get { return partSentHandler; }
        }
	    /// <summary>
        /// A delegate that will be called whenever a file was sent to at least one destination.
        /// <para>
        /// The delegate gives the FileSenderBot that sent the file, the TransferId that was generated for the file, and the destination that it was sent to.
        /// </para>
        /// </summary>
        public OnFileSentDelegate FileSentHandler
        {
            get { return fileSentHandler; }
        }
        /// <summary>
        /// The PublishingAgent used by the bot, incase you want to subscribe to connection errors from the AutoConnection.
        /// </summary>
        public PublishingAgent Publisher
        {
            get { return publisher; }
        }

        public FileSenderBotConfig BotConfig { get; set; }
        #endregion

        #region Set Up Members
        private void SetRequiredMembers(FileTransfer.FileSenderBotConfig config, PublishingAgent publisher, OnFileSentDelegate fileSentHandler)
        {
            BotConfig = config;

            // Connect the new publisher
            this.publisher = publisher;
            this.publisher.FrameSentHandler = OnFileFrameSent;
            this.publisher.AutoConnection.ConnectHandler = OnConnect;
            this.publisher.AutoConnection.DisconnectHandler = OnDisconnect;
            this.publisher.SerializationHandler = OnSerialization;

            // Save the file sent handler
            this.fileSentHandler = fileSentHandler;
        }
        #endregion

        #region Serialization Members
        private List<long> LoadDeliveredOffsets(Guid transferId, string fileName)
        {
            // Load the active uploads of the file
            ActiveUploadsOfFile activeUploadsOfFile = ActiveUploadsOfFile.Load(fileName, BotConfig.TempFileDirectory);

            // Create the offsets that have already been delivered
            List<long> deliveredOffsets = new List<long>();

            // Check if this is a resume upload
            if (activeUploadsOfFile.ActiveUploads.ContainsKey(transferId))
                deliveredOffsets = activeUploadsOfFile.ActiveUploads[transferId].DeliveredOffsets;

            return deliveredOffsets;
        }
        private void QueueFileParts(Guid transferId, string filePath, int partSize, string destination, string fileName)
        {
            // Create the hash of the file
            uint md5 = Hashers.MD5Hash(filePath);

            // Load the list of delivered offsets
            List<long> deliveredOffsets = LoadDeliveredOffsets(transferId, fileName);

            // Open the file
            using (FileStream fs = File.OpenRead(filePath))
            {
                // Set the file size
                long fileSize = fs.Length;

                using (BinaryReader br = new BinaryReader(fs))
                {
                    for (long i = 0; i < fileSize; i += partSize)
                    {
                        // Check if it's the last part
                        if (fileSize - i < partSize)
                            partSize = Convert.ToInt32(fileSize - i);

                        // Read
                        byte[] data = br.ReadBytes(partSize);

                        // Check if it hasn't been sent before
                        if (!deliveredOffsets.Contains(i))
                        {
                            // Generate a FileFrame for the bytes
                            FrameFilePart frame = new FrameFilePart(transferId, i, data, fileName, fileSize, md5);

                            // Queue the frame
                            if (string.IsNullOrEmpty(destination))
                            {
                                publisher.AddToOutbox(frame);
                            }
                            else
                            {
                                publisher.AddToOutbox(frame, destination);
                            }
                        }
                        else
                        {
                            LOG.DebugFormat("Already sent this piece, ignoring it. [Offset: {0}]", i);
                        }
                    }
                }
            }
        }
        private bool UploadComplete(ActiveUpload upload, FrameFilePart part)
        {
            bool complete = true;

            // Make sure all the parts have arrived
            for (long i = 0; i < part.FileSize; i += BotConfig.FilePartSize)
            {
                if (i > part.FileSize)
                {
                    // Find out how much over we've gone
                    long over = i - part.FileSize;
                    // Readjust i
                    i = (part.FileSize - (BotConfig.FilePartSize - over));

                    // See if we've deliered the final part
                    complete = upload.DeliveredOffsets.Contains(i);
                    break;
                }

                // See if we've delivered the part
                if (!upload.DeliveredOffsets.Contains(i))
                {
                    // We failed to deliver
                    complete = false;
                    break;
                }
            }

            return complete;
        }

        private byte[] OnSerialization(Frame frame)
        {
            // Get the JSON for the frame
            string json = FrameHelper.ToJSON(frame);

            if (frame.Type == FrameType.FilePart)
            {
                // Typecast
                FrameFilePart filePart = frame as FrameFilePart;

                // Encode the byte[] to base64
                string base64Payload = Convert.ToBase64String(filePart.Payload);

                // Find the "Payload" string index
                int payloadStartIndex = json.IndexOf("\"Payload\":") + 10;

                // Find the index of the ending square bracket
                int payloadEndIndex = json.IndexOf("]", payloadStartIndex) + 1;

                // Remove the empty "Payload" block
                json = json.Remove(payloadStartIndex, (payloadEndIndex - (payloadStartIndex)));

                // Insert the base64 encoded string
                json = json.Insert(payloadStartIndex, string.Format("\"{0}\"", base64Payload));
            }

            return Encoding.UTF8.GetBytes(json);
        }

        #endregion

        #region Connection Members
        /// <summary>
        /// Whenever a file frame is sent
        /// </summary>
        private void OnFileFrameSent(Frame fileFrame, string route)
        {
            // Check the type of frame
            if (fileFrame.Type == FrameType.FilePart)
            {
                // Map the file frame
                FrameFilePart filePart = fileFrame as FrameFilePart;

                // Load the list of this file's active uploads
                ActiveUploadsOfFile activeUploadsOfFile = ActiveUploadsOfFile.Load(filePart.FileName, BotConfig.TempFileDirectory);

                // Check if this is a known upload
                if (activeUploadsOfFile.ActiveUploads.ContainsKey(filePart.TransferId))
                {
                    // Add the offset to the list of delivered offsets for the upload
                    activeUploadsOfFile.ActiveUploads[filePart.TransferId].DeliveredOffsets.Add(filePart.Offset);
                }
                else
                {
                    // Create a new active upload
                    activeUploadsOfFile.ActiveUploads.Add(filePart.TransferId, new ActiveUpload(new List<long>() { filePart.Offset }, route));
                }

                // Save the file
                ActiveUploadsOfFile.Dump(activeUploadsOfFile, filePart.FileName, BotConfig.TempFileDirectory);

                // Check for a part sent delegate
                if (partSentHandler != null)
                {
                    // Call the part sent handler
                    partSentHandler(this, filePart, route, activeUploadsOfFile.ActiveUploads[filePart.TransferId].DeliveredOffsets);
                }

                // Check if this is the last part
                if (UploadComplete(activeUploadsOfFile.ActiveUploads[filePart.TransferId], filePart))
                {
                    // Get the copy of the destination before removing it
                    string destination = activeUploadsOfFile.ActiveUploads[filePart.TransferId].Destination;

                    // This transfer is complete, so remove it
                    activeUploadsOfFile.ActiveUploads.Remove(filePart.TransferId);

                    // Save the file
                    ActiveUploadsOfFile.Dump(activeUploadsOfFile, filePart.FileName, BotConfig.TempFileDirectory);

                    // Call the file sent delegate
                    fileSentHandler(this, filePart.TransferId, filePart.FileName, destination, filePart.FileSize);
                }
            }
        }
        private void OnConnect(AutoConnection sender)
        {
            LOG.InfoFormat("Connected to broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);

            if (connectHandler != null)
                connectHandler(this);
        }
        private void OnDisconnect(AutoConnection sender)
        {
            LOG.InfoFormat("Disconnected from broker. [Host: {0}, VHost: {1}, UserName: {2}]", sender.ConnectionFactory.HostName, sender.ConnectionFactory.VirtualHost, sender.ConnectionFactory.UserName);

            if (disconnectHandler != null)
                disconnectHandler(this);
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Connects the bot to the RMTMS messaging system, to be able to start sending files.
        /// </summary>
        public void StartSending()
        {
            // Log the function
            FunctionLogger.Log(LOG, "FileSenderBot.StartSending");

            try
            {
                // Start the publishing agent
                publisher.StartPublishing();
            }
            catch (Exception ex)
            {
                LOG.Error("An unhandled exception occured while starting the FileSenderBot", ex);

                throw;
            }
        }
        /// <summary>
        /// Disconnects the bot from the RMTMS messaging system, to be able to stop sending files.
        /// </summary>
        public void StopSending()
        {
            // Log the function
            FunctionLogger.Log(LOG, "FileSenderBot.StopSending");

            try
            {
                // Stop the publishing agent
                publisher.StopPublishing();
            }
            catch (Exception ex)
            {
                LOG.Error("An unhandled exception occurred while stopping the FileSenderBot", ex);

                throw;
            }
        }
        /// <summary>
        /// Sends a file to its configured destinations by using Bot's settings.
        /// </summary>
        /// <param name="filePath">Full file path (absolute).</param>
        /// <returns>A unique identifier for the transfer (to the last destination, where there are several).</returns>
        public Guid QueueFileForSend(string filePath)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FileSenderBot.QueueFileForSend", filePath);

            if (BotConfig.Destinations != null)
            {
                // Queue the send
                return QueueFileForSend(filePath, BotConfig.Destinations);
            }
            else
                return QueueFileForSend(filePath, new List<string>() { "" });
        }
        /// <summary>
        /// Sends a file to a specified set of destinations.
        /// </summary>
        /// <param name="filePath">Full file path (absolute).</param>
        /// <param name="destinations">The destinations the file will be sent to.</param>
        /// <returns>A unique identifier for the transfer (to the last destination, where there are several).</returns>
        public Guid QueueFileForSend(string filePath, List<string> destinations)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FileSenderBot.QueueFileForSend", filePath, destinations);

            // Queue the send
            return QueueFileForSend(filePath, destinations, Path.GetFileName(filePath));
        }
        /// <summary>
        /// Sends a file to a specified set of destinations under a specific filename.
        /// </summary>
        /// <param name="filePath">Full file path (absolute).</param>
        /// <param name="destinations">The destinations the file will be sent to.</param>
        /// <param name="fileName">The name the file will arrive under.</param>
        /// <returns>A unique identifier for the transfer (to the last destination, where there are several).</returns>
        public Guid QueueFileForSend(string filePath, List<string> destinations, string fileName)
        {
            FunctionLogger.Log(LOG, "FileSenderBot.QueueFileForSend", filePath, destinations);

            Guid transferId = Guid.Empty;

            // Generate a queue the file for each destination
            foreach (string destination in destinations)
            {
                // Create a unique id for the transfer to this destination, so that its delivered offsets are its own
                transferId = Guid.NewGuid();

                try
                {
                    // Send the file bytes
                    QueueFileParts(transferId, filePath, BotConfig.FilePartSize, destination, fileName);
                }
                catch (Exception ex)
                {
                    LOG.Error(string.Format("An unhandled exception occured when publishing a file. [File Path: {0}]", filePath), ex);

                    throw;
                }
            }

            return transferId;
        }

        /// <summary>
        /// Resumes a file transfer using the transfer id from the file that is named the same as the specified path in the FileTransferDirectory of the bots.
        /// </summary>
        /// <param name="filePath">The path of the file to identify the offsets to resume using.</param>
        public void ResumeSend(string filePath)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FileSenderBot.ResumeSend", filePath);

            if (BotConfig.Destinations != null)
            {
                ResumeSend(filePath, BotConfig.Destinations);
            }
            else
                ResumeSend(filePath, new List<string>() { "" });
        }
        /// <summary>
        /// Resumes a file transfer using the transfer id from the file that is named the same as the specified path in the FileTransferDirectory of the bots.
        /// </summary>
        /// <param name="filePath">The path of the file to identify the offsets to resume using.</param>
        public void ResumeSend(string filePath, List<string> destinations)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FileSenderBot.ResumeSend", filePath, destinations);

            ResumeSend(filePath, destinations, Path.GetFileName(filePath));
        }
        /// <summary>
        /// Resumes a file transfer using the transfer id from the file that is named the same as the specified file name in the FileTransferDirectory of the bots.
        /// </summary>
        /// <param name="filePath">The path of the file to identify the offsets to resume using.</param>
        public void ResumeSend(string filePath, List<string> destinations, string fileName)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FileSenderBot.ResumeSend", filePath, destinations, fileName);

            // Whether a resume has been found
            bool resumeFound = false;

            // Load the uploads of the file
            ActiveUploadsOfFile activeUploadsOfFile = ActiveUploadsOfFile.Load(fileName, BotConfig.TempFileDirectory);
            
            // Loop through the active uploads
            foreach (Guid transferId in activeUploadsOfFile.ActiveUploads.Keys)
            {
                // Don't start a new transfer
                resumeFound = true;

                // Queue the ones that haven't been delivered
                QueueFileParts(
                    transferId,
                    filePath,
                    BotConfig.FilePartSize,
                    activeUploadsOfFile.ActiveUploads[transferId].Destination,
                    fileName
                );
            }
            
            // Just send the file if a resume wasn't found
            if (!resumeFound)
                QueueFileForSend(filePath, destinations, fileName);
        }

        public void SendOpenFileEvent(string fileName)
        {
            // Log the function
            FunctionLogger.Log(LOG, "FileSenderBot.SendOpenFileEvent", fileName);

            // Create the file auto open event
            FrameEventOpenFile ev = new FrameEventOpenFile(fileName);

            // Send it
            publisher.AddToOutbox(ev);
        }
        #endregion
    }
}
