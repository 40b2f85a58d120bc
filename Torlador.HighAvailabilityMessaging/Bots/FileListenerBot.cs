/*
 * Reassembles files sent as JSON frames over a broker subscription and notifies the host
 * application through delegates. Each constructor hands the SubscriptionAgent to
 * SetRequiredMembers, which points the agent's deserialization, frame and connection callbacks at
 * this bot, so every inbound message runs through OnDeserialization and then OnFrameReceived. File
 * parts are bounds-checked and written at their offset into a temporary file named by the transfer
 * id. After each write, the file's length and checksum decide whether the completed-file delegate
 * fires. Open-file events go to an optional handler, and StartListening and StopListening start
 * and stop the subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using RabbitMQ.Client;
using Torlador.HighAvailabilityMessaging.Agents;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador.HighAvailabilityMessaging.Bots
{
    public class FileListenerBot
    {
        private static readonly ILog LOG = LogManager.GetLogger("FileListenerBot");

        /// <summary>
        /// Raised when a transfer's temp file has reached the announced size and its hash matches
        /// the part's checksum; tempFilePath is the reassembled file under TempDirectory.
        /// </summary>
        public delegate void OnFileReceivedDelegate(FileListenerBot sender, Guid transferId, String fileName, String tempFilePath, String replyTo, Int64 fileSize);
        public delegate void OnConfigReceivedDelegate(FileListenerBot sender, Dictionary<String, String> config);
        /// <summary>
        /// Raised after every accepted part has been written to disk, before the completion check
        /// runs.
        /// </summary>
        public delegate void OnPartReceivedDelegate(FileListenerBot sender, FrameFilePart filePart, String replyTo);
        public delegate void OnOpenFileDelegate(FileListenerBot sender, FrameEventOpenFile openFile, String replyTo);
        public delegate void OnConnectDelegate(FileListenerBot sender);
        public delegate void OnDisconnectDelegate(FileListenerBot sender);

        /// <summary>
        /// Every optional handler that is invoked below is tested for null first; only
        /// fileReceivedHandler is called unconditionally.
        /// </summary>
        private OnConfigReceivedDelegate configHandler;
        private OnDisconnectDelegate disconnectHandler;
        private OnConnectDelegate connectHandler;
        private OnPartReceivedDelegate partReceivedHandler;
        private OnFileReceivedDelegate fileReceivedHandler;
        private SubscriptionAgent subscription;
        private String tempDirectory;
        private OnOpenFileDelegate openFileHandler;

        /// <summary>
        /// The overloads differ only in how many optional handlers they set; each one calls
        /// SetRequiredMembers first, so the subscription callbacks are registered no matter which
        /// overload is used.
        /// </summary>
        public FileListenerBot(SubscriptionAgent subscription, OnFileReceivedDelegate fileReceivedHandler, String localTempDirectory)
        {
            FunctionLogger.Log(LOG, "FileListenerBot.ctor", new Object[] { subscription, fileReceivedHandler, localTempDirectory });
            SetRequiredMembers(subscription, fileReceivedHandler, localTempDirectory);
        }

        public FileListenerBot(SubscriptionAgent subscription, OnFileReceivedDelegate fileReceivedHandler, String localTempDirectory, OnPartReceivedDelegate fileFrameReceivedHandler)
        {
            FunctionLogger.Log(LOG, "FileListenerBot.ctor", new Object[] { subscription, fileReceivedHandler, fileFrameReceivedHandler, localTempDirectory });
            SetRequiredMembers(subscription, fileReceivedHandler, localTempDirectory);
            this.partReceivedHandler = fileFrameReceivedHandler;
        }

        public FileListenerBot(SubscriptionAgent subscription, OnFileReceivedDelegate fileReceivedHandler, String localTempDirectory, OnPartReceivedDelegate fileFrameReceivedHandler, OnConnectDelegate connectHandler, OnDisconnectDelegate disconnectHandler)
        {
            FunctionLogger.Log(LOG, "FileListenerBot.ctor", new Object[] { subscription, fileReceivedHandler, localTempDirectory, fileFrameReceivedHandler, connectHandler, disconnectHandler });
            SetRequiredMembers(subscription, fileReceivedHandler, localTempDirectory);
            this.partReceivedHandler = fileFrameReceivedHandler;
            this.connectHandler = connectHandler;
            this.disconnectHandler = disconnectHandler;
        }

        public FileListenerBot(SubscriptionAgent subscription, OnFileReceivedDelegate fileReceivedHandler, String localTempDirectory, OnPartReceivedDelegate fileFrameReceivedHandler, OnConnectDelegate connectHandler, OnDisconnectDelegate disconnectHandler, OnConfigReceivedDelegate configHandler)
        {
            FunctionLogger.Log(LOG, "FileListenerBot.ctor", new Object[] { subscription, fileReceivedHandler, localTempDirectory, fileFrameReceivedHandler, connectHandler, disconnectHandler, configHandler });
            SetRequiredMembers(subscription, fileReceivedHandler, localTempDirectory);
            this.partReceivedHandler = fileFrameReceivedHandler;
            this.connectHandler = connectHandler;
            this.disconnectHandler = disconnectHandler;
            this.configHandler = configHandler;
        }



        public OnConfigReceivedDelegate ConfigHandler
        {
            get { return configHandler; }
            set { configHandler = value; }
        }

        public OnDisconnectDelegate DisconnectHandler
        {
            get { return disconnectHandler; }
            set { disconnectHandler = value; }
        }

        public OnConnectDelegate ConnectHandler
        {
            get { return connectHandler; }
            set { connectHandler = value; }
        }

        /// <summary>
        /// Read-only, so the part handler can only be supplied through a constructor.
        /// </summary>
        public OnPartReceivedDelegate PartReceivedHandler
        {
            get { return partReceivedHandler; }
        }

        public OnFileReceivedDelegate FileReceivedHandler
        {
            get { return fileReceivedHandler; }
        }

        public SubscriptionAgent Subscription
        {
            get { return subscription; }
        }

        public String TempDirectory
        {
            get { return tempDirectory; }
        }

        /// <summary>
        /// This is the only handler with no constructor parameter, so open-file events are dropped
        /// until it is assigned.
        /// </summary>
        public OnOpenFileDelegate OpenFileHandler
        {
            get { return openFileHandler; }
            set { openFileHandler = value; }
        }



        /// <summary>
        /// Overwrites whatever frame, deserialization, connect and disconnect handlers the agent
        /// and its AutoConnection already had, so a second bot built on the same agent would take
        /// over its callbacks. OnConnect and OnDisconnect read the handler fields at call time,
        /// which means later property changes take effect.
        /// </summary>
        private void SetRequiredMembers(SubscriptionAgent subscription, OnFileReceivedDelegate fileReceivedHandler, String tempDirectory)
        {
            this.subscription = subscription;

            //Routes the subscription's frame, deserialization and connection events to this bot
            this.subscription.FrameReceivedHandler = OnFrameReceived;
            this.subscription.DeserializationHandler = OnDeserialization;
            this.subscription.AutoConnection.ConnectHandler = OnConnect;
            this.subscription.AutoConnection.DisconnectHandler = OnDisconnect;

            this.fileReceivedHandler = fileReceivedHandler;
            this.tempDirectory = tempDirectory;
        }

        /// <summary>
        /// Runs after every part. The length test rejects most calls because the file only reaches
        /// FileSize once the part with the highest offset is on disk. For example, with FileSize
        /// 100 and 40-byte parts at offsets 0, 40 and a 20-byte part at 80, the length first
        /// matches when offset 80 arrives. If that part lands before offset 40, the hash over the
        /// incomplete content fails, and the check repeats when later parts arrive.
        /// </summary>
        private Boolean DownloadComplete(String localFilePath, FrameFilePart filePart)
        {
            FileInfo localFileInfo = new FileInfo(localFilePath);

            if (localFileInfo.Length == filePart.FileSize)
            {
                // Hashes the whole file from disk, so this cost is paid again on every part that
                // arrives once the length is already full.
                UInt32 checksum = Hashers.MD5Hash(localFilePath);

                return checksum == filePart.CheckSum;
            }
            else
            {
                LOG.DebugFormat("Download is not complete. [Local file path: {0}]", localFilePath);

                return false;
            }   
        }

        /// <summary>
        /// Replaces the payload that FrameHelper.FromJSON produced with bytes decoded straight from
        /// the JSON text. The +11 below is the 10 characters of "Payload": plus the opening quote
        /// of the string value. The end is the first quote-comma pair after that point, so the
        /// value must be a base64 string followed by another key.
        /// </summary>
        private Frame OnDeserialization(Byte[] frameBytes)
        {
            String json = System.Text.Encoding.UTF8.GetString(frameBytes);

            Frame frame = FrameHelper.FromJSON(json);

            // Frames of any other type are returned exactly as FrameHelper parsed them.
            if (frame.Type == FrameType.FilePart)
            {
                FrameFilePart part = frame as FrameFilePart;

                //Reads the base64 encoded file part byte array directly from the JSON text

                //Character 11 after the start of the "Payload" key is the start of the File Part byte array
                int firstIndexOfPayload = json.IndexOf("\"Payload\":") + 11;

                //The closing quote followed by a comma marks the end of the File Part byte array
                int lastIndexOfPayload = json.IndexOf("\",", firstIndexOfPayload);

                //Retrieves the content between the start of the File Part byte array object and the last character before the next object
                String base64 = json.Substring(firstIndexOfPayload, lastIndexOfPayload - firstIndexOfPayload);

                //Converts the base64 encoded File Part byte array back into a usable byte array, and saves it to the File Part object
                part.Payload = Convert.FromBase64String(base64);

                return part;
            }
            else
            {
                return frame;
            }
        }

        /// <summary>
        /// Invoked once for each deserialized frame; replyTo comes from the incoming message and is
        /// passed unchanged to every handler.
        /// </summary>
        private void OnFrameReceived(IModel channel, Frame frame, String replyTo)
        {
            LOG.DebugFormat("Processing frame from inbox. [Frame: {0}]", frame);

            switch (frame.Type)
            {
                 case FrameType.FilePart:

                    FrameFilePart part = frame as FrameFilePart;

                    //Only parts that fall entirely within the announced file size are written
                    if (part.Payload == null || part.FileSize < 0 || part.Offset < 0 || part.Offset > part.FileSize - part.Payload.Length)
                    {
                        // Example: with FileSize 100 and a 40-byte payload, offsets 0 to 60 are
                        // accepted; offset 61 would write past byte 99 and ends up here.
                        LOG.ErrorFormat("Received a file part outside the bounds of the file. Discarding. [Frame: {0}]", frame);
                        break;
                    }

                    //Creates a temporary location on disk to gradually save the file to
                    String localFilePath = Path.Combine(TempDirectory, part.TransferId.ToString());

                    //Writes the incoming file part at the correct offset - we will need multiple frames to build the complete file
                    using (FileStream stream = File.Open(localFilePath, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        // OpenOrCreate neither truncates the file nor requires parts in order, so
                        // earlier parts stay intact, and a repeated part simply rewrites the same
                        // bytes.
                        stream.Seek(part.Offset, SeekOrigin.Begin);
                        stream.Write(part.Payload, 0, part.Payload.Length);
                    }

                    //Calls the file part received handler to notify the listening application that it has received a part of the file
                    if (partReceivedHandler != null)
                        partReceivedHandler(this, part, replyTo);

                    // fileReceivedHandler is invoked without a null test, so it must be supplied
                    // to the constructor. It fires again if a part of an already complete transfer
                    // is redelivered, since length and checksum still match.
                    if (DownloadComplete(localFilePath, part))
                    {
                        //This call signifies that the file is complete
                        fileReceivedHandler(this, part.TransferId, part.FileName, localFilePath, replyTo, part.FileSize);
                    }

                    break;
                case FrameType.Event:

                    FrameEvent evnt = frame as FrameEvent;
                    // Only OpenFile is handled here; other event types fall through without any
                    // log entry.
                    switch (evnt.EventType)
                    {
                        case EventType.OpenFile:
                            FrameEventOpenFile openFile = evnt as FrameEventOpenFile;

                            if (openFileHandler != null)
                                openFileHandler(this, openFile, replyTo);

                            break;
                    }

                    break;
                // Any frame that is neither a file part nor an event is logged and dropped without
                // reaching a handler.
                default:
                    LOG.ErrorFormat("Received a frame of an un-expected type. Discarding. [Frame: {0}]", frame);
                    break;
            }
        }

        /// <summary>
        /// Registered in SetRequiredMembers; logs the broker's host, virtual host and user name
        /// before forwarding to the optional handler.
        /// </summary>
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

        /// <summary>
        /// Failures from starting the subscription are logged and then rethrown with their original
        /// stack, so the caller still sees them.
        /// </summary>
        public void StartListening()
        {
            FunctionLogger.Log(LOG, "FileListenerBot.StartListening", new Object[0]);
            try
            {
                subscription.StartSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occured while starting the FileListenerBot", e);
                throw;
            }
        }

        /// <summary>
        /// Stopping mirrors StartListening: failures are logged and rethrown rather than swallowed.
        /// </summary>
        public void StopListening()
        {
            FunctionLogger.Log(LOG, "FileListenerBot.StopListening", new Object[0]);
            try
            {
                subscription.StopSubscription();
            }
            catch (Exception e)
            {
                LOG.Error("An unhandled exception occurred while stopping the FileListenerBot", e);
                throw;
            }
        }
    }
}
