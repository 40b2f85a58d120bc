using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torlador.HighAvailabilityMessaging.Bots;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Xunit;

namespace Tests
{
    public class FileTransferTests
    {
        private class Pair
        {
            public FileSenderBot Sender;
            public FileListenerBot Listener;
            public string SenderDirectory = Broker.TempDirectory(), ListenerDirectory = Broker.TempDirectory();
            public ConcurrentQueue<int> PartsSent = new ConcurrentQueue<int>();
            public ConcurrentQueue<FrameFilePart> PartsReceived = new ConcurrentQueue<FrameFilePart>();
            public ConcurrentQueue<string> FilesSent = new ConcurrentQueue<string>();
            public ConcurrentQueue<Tuple<string, string, long>> FilesReceived = new ConcurrentQueue<Tuple<string, string, long>>();
            public ConcurrentQueue<string> Opened = new ConcurrentQueue<string>();
        }

        private static Pair Start()
        {
            string exchange = Broker.Unique("files"), queue = Broker.Unique("files-q");
            Broker.Declare(exchange, queue, "file");
            var pair = new Pair();
            pair.Sender = FileSenderBotFactory.Create(new FileSenderBotConfig(Broker.Config("FilePartSize", "1000", "TempFileDirectory", pair.SenderDirectory)),
                Broker.Feature(exchange, "file", null),
                (bot, transferId, fileName, destination, size) => pair.FilesSent.Enqueue(fileName),
                (bot, part, destination, delivered) => pair.PartsSent.Enqueue(part.Offset),
                "guest", "guest", null);
            pair.Listener = FileListenerBotFactory.Create(new FileListenerBotConfig(Broker.Config("TempFileDirectory", pair.ListenerDirectory)),
                Broker.Feature(null, null, queue),
                (bot, transferId, fileName, tempFilePath, replyTo, size) => pair.FilesReceived.Enqueue(Tuple.Create(fileName, tempFilePath, size)),
                (bot, part, replyTo) => pair.PartsReceived.Enqueue(part),
                "guest", "guest", null);
            pair.Listener.OpenFileHandler = (bot, openFile, replyTo) => pair.Opened.Enqueue(openFile.FileName);
            pair.Listener.StartListening();
            pair.Sender.StartSending();
            return pair;
        }

        private static void Stop(Pair pair)
        {
            pair.Sender.StopSending();
            pair.Listener.StopListening();
        }

        private static string WriteFile(string directory, int size)
        {
            string path = Path.Combine(directory, "field.bin");
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray());
            return path;
        }

        [Fact]
        public void FileOfSeveralPartsArrivesWholeAndOpenFileEventReachesListener()
        {
            Pair pair = Start();
            try
            {
                string path = WriteFile(Broker.TempDirectory(), 3500);
                pair.Sender.QueueFileForSend(path);
                Assert.True(Broker.WaitFor(() => pair.FilesReceived.Count == 1));
                Tuple<string, string, long> received = pair.FilesReceived.Single();
                Assert.Equal("field.bin", received.Item1);
                Assert.Equal(3500, received.Item3);
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(received.Item2));
                Assert.Equal(Hashers.MD5Hash(path), pair.PartsReceived.First().CheckSum);
                Assert.True(Broker.WaitFor(() => pair.FilesSent.Count == 1));
                Assert.Equal(new[] { 0, 1000, 2000, 3000 }, pair.PartsSent.OrderBy(o => o));

                pair.Sender.SendOpenFileEvent("field.bin");
                Assert.True(Broker.WaitFor(() => pair.Opened.Count == 1));
                Assert.Equal("field.bin", pair.Opened.Single());
            }
            finally { Stop(pair); }
        }

        [Fact]
        public void ResumeSendSendsOnlyThePartsNotYetDelivered()
        {
            Pair pair = Start();
            try
            {
                string path = WriteFile(Broker.TempDirectory(), 3500);
                var uploads = new ActiveUploadsOfFile();
                uploads.ActiveUploads.Add(Guid.NewGuid(), new ActiveUpload(new List<int> { 0, 2000 }, ""));
                ActiveUploadsOfFile.Dump(uploads, "field.bin", pair.SenderDirectory);

                pair.Sender.ResumeSend(path);
                Assert.True(Broker.WaitFor(() => pair.FilesSent.Count == 1));
                Assert.Equal(new[] { 1000, 3000 }, pair.PartsSent.OrderBy(o => o));
                Assert.True(Broker.WaitFor(() => pair.PartsReceived.Count == 2));
                Assert.Empty(ActiveUploadsOfFile.Load("field.bin", pair.SenderDirectory).ActiveUploads);
            }
            finally { Stop(pair); }
        }

        [Fact]
        public void PartOutsideTheFileIsDiscarded()
        {
            Pair pair = Start();
            try
            {
                Guid outside = Guid.NewGuid();
                pair.Sender.Publisher.AddToOutbox(new FrameFilePart(outside, 8, new byte[] { 1, 2, 3, 4 }, "bad.bin", 10, 0));
                pair.Sender.QueueFileForSend(WriteFile(Broker.TempDirectory(), 500));
                Assert.True(Broker.WaitFor(() => pair.FilesReceived.Count == 1));
                Assert.Equal("field.bin", pair.PartsReceived.Single().FileName);
                Assert.False(File.Exists(Path.Combine(pair.ListenerDirectory, outside.ToString())));
            }
            finally { Stop(pair); }
        }
    }
}
