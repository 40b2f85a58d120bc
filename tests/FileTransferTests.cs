/*
 * These tests check that the file sender bot cuts a file into parts and that listeners rebuild it
 * whole. They also cover resuming from an upload status file, sending to two destinations, failure
 * when the status file is locked, and dropping a stray part. A Pair joins one sender and one
 * listener on an exchange of its own. It keeps separate temporary directories for each side and
 * queues that collect what each callback reports. Tests start a Pair, queue a file written by
 * WriteFile, wait for the callbacks, and stop the Pair in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torlador.HighAvailabilityMessaging.Bots;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Xunit;

namespace Tests
{
    public class FileTransferTests
    {
        /// <summary>
        /// Shared state for one test. The sender and listener callbacks fill these queues from the
        /// bots' threads, and the test reads them after WaitFor.
        /// </summary>
        private class Pair
        {
            public FileSenderBot Sender;
            public FileListenerBot Listener;
            /// <summary>
            /// Each Pair gets a fresh exchange and its own two directories. The sender's status
            /// files and the listener's temporary files therefore never mix, even between tests.
            /// </summary>
            public string Exchange = Broker.Unique("files"), SenderDirectory = Broker.TempDirectory(), ListenerDirectory = Broker.TempDirectory();
            /// <summary>
            /// Holds the offset of each part the sender reports.
            /// </summary>
            public ConcurrentQueue<long> PartsSent = new ConcurrentQueue<long>();
            public ConcurrentQueue<FrameFilePart> PartsReceived = new ConcurrentQueue<FrameFilePart>();
            public ConcurrentQueue<string> FilesSent = new ConcurrentQueue<string>();
            public ConcurrentQueue<Tuple<string, string, long>> FilesReceived = new ConcurrentQueue<Tuple<string, string, long>>();
            public ConcurrentQueue<string> Opened = new ConcurrentQueue<string>();
        }

        /// <summary>
        /// The part size is set to 1000 bytes, so a 3500-byte file goes out as four parts. The
        /// sender's feature topic is "file". A listener bound under another routing key receives
        /// only when the destination is named on the send, as the two-destination test does with
        /// "a" and "b".
        /// </summary>
        private static Pair Start(string routingKey = "file")
        {
            var pair = new Pair();
            pair.Sender = FileSenderBotFactory.Create(new FileSenderBotConfig(Broker.Config("FilePartSize", "1000", "TempFileDirectory", pair.SenderDirectory)),
                Broker.Feature(pair.Exchange, "file", null),
                (bot, transferId, fileName, destination, size) => pair.FilesSent.Enqueue(destination),
                (bot, part, destination, delivered) => pair.PartsSent.Enqueue(part.Offset),
                "guest", "guest", null);
            // The open-file handler is set after the factory call and before the sender starts, so
            // it is in place before the test's first send.
            pair.Listener = Listen(pair, routingKey);
            pair.Listener.OpenFileHandler = (bot, openFile, replyTo) => pair.Opened.Enqueue(openFile.FileName);
            pair.Sender.StartSending();
            return pair;
        }

        // A listener on a queue of its own, bound to the pair's exchange with the routing key.
        private static FileListenerBot Listen(Pair pair, string routingKey)
        {
            string queue = Broker.Unique("files-q");
            Broker.Declare(pair.Exchange, queue, routingKey);
            // The listener keeps its incoming temporary files in the Pair's listener directory.
            // Each finished file is recorded as its name, its temporary path and its size.
            FileListenerBot listener = FileListenerBotFactory.Create(new FileListenerBotConfig(Broker.Config("TempFileDirectory", pair.ListenerDirectory)),
                Broker.Feature(null, null, queue),
                (bot, transferId, fileName, tempFilePath, replyTo, size) => pair.FilesReceived.Enqueue(Tuple.Create(fileName, tempFilePath, size)),
                (bot, part, replyTo) => pair.PartsReceived.Enqueue(part),
                "guest", "guest", null);
            listener.StartListening();
            return listener;
        }

        private static void Stop(Pair pair)
        {
            pair.Sender.StopSending();
            pair.Listener.StopListening();
        }

        /// <summary>
        /// Byte i holds i*7 truncated to a byte; for example, byte 37 holds 259, which becomes 3.
        /// Neighbouring parts differ, so a part written at the wrong offset fails the byte-for-byte
        /// comparison.
        /// </summary>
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
                // With 1000-byte parts, 3500 bytes give offsets 0, 1000, 2000 and 3000, and the
                // last part holds 500 bytes.
                string path = WriteFile(Broker.TempDirectory(), 3500);
                pair.Sender.QueueFileForSend(path);
                Assert.True(Broker.WaitFor(() => pair.FilesReceived.Count == 1));
                Tuple<string, string, long> received = pair.FilesReceived.Single();
                Assert.Equal("field.bin", received.Item1);
                Assert.Equal(3500, received.Item3);
                // Item2 is the listener's temporary path, which must hold the source bytes
                // exactly.
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(received.Item2));
                // The first part received carries the MD5 of the whole source file as its
                // CheckSum.
                Assert.Equal(Hashers.MD5Hash(path), pair.PartsReceived.First().CheckSum);
                Assert.True(Broker.WaitFor(() => pair.FilesSent.Count == 1));
                // Parts can be reported in any order, so the offsets are sorted before the
                // comparison.
                Assert.Equal(new long[] { 0, 1000, 2000, 3000 }, pair.PartsSent.OrderBy(o => o));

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
                // The status entry below lists offsets 0 and 2000 for one upload. ResumeSend must
                // then send only 1000 and 3000.
                string path = WriteFile(Broker.TempDirectory(), 3500);
                var uploads = new ActiveUploadsOfFile();
                uploads.ActiveUploads.Add(Guid.NewGuid(), new ActiveUpload(new List<long> { 0, 2000 }, ""));
                // The status is dumped under the name "field.bin" in the sender's
                // TempFileDirectory, which is where ResumeSend looks for the file of that name.
                ActiveUploadsOfFile.Dump(uploads, "field.bin", pair.SenderDirectory);

                pair.Sender.ResumeSend(path);
                Assert.True(Broker.WaitFor(() => pair.FilesSent.Count == 1));
                Assert.Equal(new long[] { 1000, 3000 }, pair.PartsSent.OrderBy(o => o));
                Assert.True(Broker.WaitFor(() => pair.PartsReceived.Count == 2));
                // Once the resumed upload completes, its entry is gone from the reloaded status.
                Assert.Empty(ActiveUploadsOfFile.Load("field.bin", pair.SenderDirectory).ActiveUploads);
            }
            finally { Stop(pair); }
        }

        [Fact]
        public void FileSentToTwoDestinationsArrivesWholeAtEachUnderATransferOfItsOwn()
        {
            // The Pair's listener is bound under "a" and a second listener under "b" on the same
            // exchange. Each listener receives only the destination routed to it.
            Pair pair = Start("a");
            FileListenerBot second = Listen(pair, "b");
            try
            {
                string path = WriteFile(Broker.TempDirectory(), 3500);
                pair.Sender.QueueFileForSend(path, new List<string> { "a", "b" });
                Assert.True(Broker.WaitFor(() => pair.FilesReceived.Count == 2 && pair.FilesSent.Count == 2));
                Assert.Equal(new[] { "a", "b" }, pair.FilesSent.OrderBy(d => d));
                // Two distinct temporary paths show that each destination was received as a
                // transfer of its own.
                Assert.Equal(2, pair.FilesReceived.Select(r => r.Item2).Distinct().Count());
                foreach (Tuple<string, string, long> received in pair.FilesReceived)
                    Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(received.Item2));
            }
            finally
            {
                Stop(pair);
                second.StopListening();
            }
        }

        [Fact]
        public void StatusFileHeldByAnotherProcessEndsInAnIOExceptionAfterTheRetries()
        {
            string directory = Broker.TempDirectory();
            // The status file lands at "field.bin.uploadstatus" in the directory, which is the
            // path opened below.
            ActiveUploadsOfFile.Dump(new ActiveUploadsOfFile(), "field.bin", directory);
            // FileShare.None keeps both the read and the write below from opening the file for as
            // long as this handle lives.
            using (File.Open(Path.Combine(directory, "field.bin.uploadstatus"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Task load = Task.Run(() => ActiveUploadsOfFile.Load("field.bin", directory));
                Task dump = Task.Run(() => ActiveUploadsOfFile.Dump(new ActiveUploadsOfFile(), "field.bin", directory));
                // Wait rethrows the task's failure wrapped in an AggregateException. Its inner
                // exception must be an IOException, and it must arrive within 30 seconds, after
                // the retries give up.
                foreach (Task task in new[] { load, dump })
                    Assert.IsAssignableFrom<IOException>(Assert.Throws<AggregateException>(() => task.Wait(30000)).InnerException);
            }
        }

        [Fact]
        public void PartOutsideTheFileIsDiscarded()
        {
            Pair pair = Start();
            try
            {
                Guid outside = Guid.NewGuid();
                // This part goes straight into the publisher's outbox under a transfer id that no
                // file uses, and its bytes fall outside the file it names. A real 500-byte file,
                // sent in one part, follows it.
                pair.Sender.Publisher.AddToOutbox(new FrameFilePart(outside, 8, new byte[] { 1, 2, 3, 4 }, "bad.bin", 10, 0));
                pair.Sender.QueueFileForSend(WriteFile(Broker.TempDirectory(), 500));
                Assert.True(Broker.WaitFor(() => pair.FilesReceived.Count == 1));
                // Only the real file's single part reaches the part handler, so the stray part is
                // never reported.
                Assert.Equal("field.bin", pair.PartsReceived.Single().FileName);
                // Nothing was written in the listener directory under the stray transfer id.
                Assert.False(File.Exists(Path.Combine(pair.ListenerDirectory, outside.ToString())));
            }
            finally { Stop(pair); }
        }
    }
}
