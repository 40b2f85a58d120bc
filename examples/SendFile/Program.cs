// Sends the file named on the command line from a FileSenderBot to a FileListenerBot
// through the RabbitMQ broker on localhost, and prints where it arrived.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torlador;
using Torlador.HighAvailabilityMessaging.Bots;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;

public static class Program
{
    public static int Main(string[] args)
    {
        // Exit code 2 is for bad usage: not exactly one argument, or a path that is not an
        // existing file; 0 and 1 below report arrival or timeout.
        if (args.Length != 1 || !File.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: SendFile.exe FILE");
            return 2;
        }

        // Exchange "DFT", queue "example-DFT" and routing key "DFT" are declared here, before
        // either bot starts.
        new MQRequisites(ConnectionHelpers.CreateAutoConnection("localhost", "guest", "guest", 5672, "/", 3, 1000), "DFT", "example-DFT", "DFT").Declare();
        var config = new Dictionary<string, string> { { "PrimaryMaxConnectionAttempts", "3" }, { "PrimaryReconnectDelay", "1000" }, { "FilePartSize", "65536" } };
        // Set by the listener's callback; Main blocks on it below.
        var arrived = new ManualResetEvent(false);

        var listener = FileListenerBotFactory.Create(new FileListenerBotConfig(config),
            new FrameFeature { Hostname = "localhost", Port = 5672, VirtualHost = "/", QueueName = "example-DFT" },
            (bot, transferId, fileName, tempFilePath, replyTo, fileSize) =>
            {
                Console.WriteLine("{0} ({1} bytes) from {2} arrived at {3}", fileName, fileSize, replyTo, tempFilePath);
                arrived.Set();
            },
            "guest", "guest", null);
        var sender = FileSenderBotFactory.Create(new FileSenderBotConfig(config),
            new FrameFeature { Hostname = "localhost", Port = 5672, VirtualHost = "/", ExchangeName = "DFT", Topic = "DFT" },
            (bot, transferId, fileName, destination, fileSize) => Console.WriteLine("{0} sent", fileName),
            "guest", "guest", null);

        // The listener starts before the file is queued, and the sender starts before
        // QueueFileForSend is called.
        listener.StartListening();
        sender.StartSending();
        // The path is made absolute against the current directory here.
        sender.QueueFileForSend(Path.GetFullPath(args[0]));
        // done is false if 30 seconds pass with no arrival; the bots are stopped either way, and
        // the exit code reports which case happened.
        bool done = arrived.WaitOne(TimeSpan.FromSeconds(30));
        sender.StopSending();
        listener.StopListening();
        return done ? 0 : 1;
    }
}
