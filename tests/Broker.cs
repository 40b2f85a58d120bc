/*
 * Shared helpers for the tests, all aimed at one broker on localhost:5672 reached as guest. The
 * assembly attribute turns off xUnit's parallel runs, so tests sharing this broker and its fixed
 * exchange and queue names run one at a time. Unique, Declare, Feature and Config build names and
 * objects for the library, TempDirectory gives fresh folders, and WaitFor polls for results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torlador;
using Torlador.HighAvailabilityMessaging.Bots.FileTransfer;
using Torlador.HighAvailabilityMessaging.MessagingTypes;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The local broker that the test command starts: guest on localhost.
    public static class Broker
    {
        public const string Host = "localhost";
        public const int Port = 5672;

        public static string Unique(string name)
        {
            // Unique("dev") gives "dev-" plus the first 8 of the Guid's 32 hex digits.
            return name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        // Topic exchange, durable queue and its bindings, declared as the library does.
        public static void Declare(string exchange, string queue, string routingKey)
        {
            new MQRequisites(ConnectionHelpers.CreateAutoConnection(Host, "guest", "guest", Port, "/", 3, 1000), exchange, queue, routingKey).Declare();
        }

        public static FrameFeature Feature(string exchange, string topic, string queue)
        {
            return new FrameFeature { Hostname = Host, Port = Port, VirtualHost = "/", ExchangeName = exchange, Topic = topic, QueueName = queue };
        }

        /// <summary>
        /// Pairs are read as key then value, and they may override the two defaults; an odd count
        /// throws IndexOutOfRangeException at the last key.
        /// </summary>
        public static Dictionary<string, string> Config(params string[] keyValues)
        {
            var config = new Dictionary<string, string> { { "PrimaryMaxConnectionAttempts", "3" }, { "PrimaryReconnectDelay", "1000" } };
            for (int i = 0; i < keyValues.Length; i += 2)
                config[keyValues[i]] = keyValues[i + 1];
            return config;
        }

        public static string TempDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), Unique("torlador"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The condition is checked before the clock, so a condition that already holds returns
        /// true at once; otherwise it is rechecked every 50 ms until the deadline passes.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
