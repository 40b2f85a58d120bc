/*
 * Builds a RabbitMQ ConnectionFactory from separate host, credential, port and virtual-host
 * values, and wraps it in an AutoConnection that retries with the given attempt limit and delay.
 * Both CreateAutoConnection overloads go through CreateConnectionFactory, so factory setup lives
 * in one place.
 */
using System.Threading;
using RabbitMQ.Client;
using Torlador.HighAvailabilityMessaging.Utilities;

namespace Torlador
{
    public static class ConnectionHelpers
    {
        public static ConnectionFactory CreateConnectionFactory(string brokerHostName, string brokerUserName, string brokerPassword, int brokerPort, string brokerVirtualHost)
        {
            ConnectionFactory cf = new ConnectionFactory();
            cf.HostName = brokerHostName;
            cf.UserName = brokerUserName;
            cf.Password = brokerPassword;
            cf.Port = brokerPort;
            cf.VirtualHost = brokerVirtualHost;
            return cf;
        }
        
        /// <summary>
        /// The AutoConnection constructor applies the priority to the calling thread at once, not
        /// to a separate worker thread.
        /// </summary>
        public static AutoConnection CreateAutoConnection(string brokerHostName, string brokerUserName, string brokerPassword, int brokerPort, string brokerVirtualHost, int maxConnectionAttempts, int reconnectDelay, ThreadPriority priority)
        {
            ConnectionFactory cf = ConnectionHelpers.CreateConnectionFactory(brokerHostName, brokerUserName, brokerPassword, brokerPort, brokerVirtualHost);
            // reconnectDelay is in milliseconds, and AutoConnection waits it out in one-second
            // steps, so a delay of 2500 waits about 3000.
            return new AutoConnection(cf, maxConnectionAttempts, reconnectDelay, priority);
        }

        public static AutoConnection CreateAutoConnection(string brokerHostName, string brokerUserName, string brokerPassword, int brokerPort, string brokerVirtualHost, int maxConnectionAttempts, int reconnectDelay)
        {
            ConnectionFactory cf = ConnectionHelpers.CreateConnectionFactory(brokerHostName, brokerUserName, brokerPassword, brokerPort, brokerVirtualHost);
            return new AutoConnection(cf, maxConnectionAttempts, reconnectDelay);
        }
    }
}
