using System;
using System.Net.Sockets;
using System.Threading;
using log4net;
using RabbitMQ.Client;
using RabbitMQ.Client.Exceptions;

namespace Torlador.HighAvailabilityMessaging.Utilities
{

    /// <summary>
    /// Thrown when something went wrong with AMQP related dealings
    /// </summary>
    public class ChannelClosedException : Exception
    {
        public ChannelClosedException()
            : base()
        {

        }

        public ChannelClosedException(string message)
            : base(message)
        {

        }
    }

    /// <summary>
    /// Provides a simple wrapper for RabbitMQ connections.
    /// It basically does the whole maintain a connection thing for ya, letting you
    /// stick to "just utilizing" it in a delegate.
    /// Use it like
    /// ConnectionFactory cf = new ConnectionFactory();
    /// cf.HostName = "whatever";
    /// cf.UserName = "whatever";
    /// etc = "whatever";
    /// AutoConnection aConn = new AutoConnection(cf, 999, 3000);
    /// aConn.ModelCallbackHandler += (connection, model) => {
    ///     // utilize the IModel here, handle any errors
    ///     // call aConn.StopAutoConnecting() to stop the connecting
    /// };
    /// aConn.MaxConnectionAttemptsReachedHandler += (connection) => {
    ///     // clean up anything needed since it's not trying to reconnect.
    /// };
    /// aConn.Utilize(); // This will block, it runs a while(true) loop setting up the connection and handling errors
    /// </summary>
    public class AutoConnection
    {
        private static readonly ILog LOG = LogManager.GetLogger("AutoConnection");

        private int connectionAttempt = 0; // The current connection attempt, this will increment every time the connection is lost, resetting it if it successfully reconnects
       
        private void HandleConnectionError(Exception ex)
        {
            LOG.Warn("A connection error was encountered while utilizing the connection's model", ex);
            LOG.DebugFormat("UserName: {0}", this.connectionFactory.UserName);
            LOG.DebugFormat("Password: {0}", "********");
            LOG.DebugFormat("HostName: {0}", this.connectionFactory.HostName);
            LOG.DebugFormat("Port: {0}", this.connectionFactory.Port);
            LOG.DebugFormat("VHost: {0}", this.connectionFactory.VirtualHost);
            
            if (this.running) // if not running, it's on the way out, there's no point in reconnecting.
            {
                if (this.disconnectHandler != null)
                    this.disconnectHandler(this); // Call the disconnect handler if there is one

                if (this.connectionAttempt < this.maxConnectionAttempts) // if the current connection attempt is less than the max attempts, continue trying to connect.
                {
                    LOG.InfoFormat("Connection Error: Pausing, reconnecting and retrying operation");
                    this.connectionAttempt++; // Increment the connection attempts
                    int timeElapsed = 0;
                    while (this.running && timeElapsed < this.reconnectDelay) // Wait the delay, checking running every second so we can cancel the connection if need be
                    {
                        Thread.Sleep(1000);
                        timeElapsed += 1000;
                    }
                    // it'll loop back up and try to reconnect (basically doing a "goto" in the while loop)
                }
                else
                {
                    LOG.Error("Max connection attempts reached, surfacing exception");
                    this.StopAutoConnecting();
                    if (this.MaxConnectionAttemptsReachedHandler != null)
                        this.MaxConnectionAttemptsReachedHandler(this);
                }
            }
        }

        public delegate void MaxConnectionAttemptsReachedDelegate(AutoConnection sender);
        public MaxConnectionAttemptsReachedDelegate MaxConnectionAttemptsReachedHandler { get; set; }

        public delegate void ModelCallbackDelegate(AutoConnection sender, IModel model);
        private ModelCallbackDelegate modelCallbackHandler;
        public ModelCallbackDelegate ModelCallbackHandler { get { return this.modelCallbackHandler; } set { this.modelCallbackHandler = value; } }

        public delegate void DisconnectedDelegate(AutoConnection sender);
        private DisconnectedDelegate disconnectHandler;
        public DisconnectedDelegate DisconnectHandler { get { return this.disconnectHandler; } set { this.disconnectHandler = value; } }

        public delegate void ConnectedDelegate(AutoConnection sender);
        private ConnectedDelegate connectHandler;
        public ConnectedDelegate ConnectHandler { get { return this.connectHandler; } set { this.connectHandler = value; } }

        private ConnectionFactory connectionFactory;
        public ConnectionFactory ConnectionFactory { get { return this.connectionFactory; } }

        private int maxConnectionAttempts;
        public int MaxConnectionAttempts { get { return this.maxConnectionAttempts; } set { this.maxConnectionAttempts = value; } }

        private int reconnectDelay; // Reconnect delay in time, in milliseconds
        public int ReconnectDelay { get { return this.reconnectDelay; } set { this.reconnectDelay = value; } }

        private bool running;
        public bool Running { get { return this.running; } }

        public AutoConnection(ConnectionFactory connectionFactory, int maxConnectionAttempts, int reconnectDelay)
        {
            this.SetRequiredMembers(connectionFactory, maxConnectionAttempts, reconnectDelay);
        }

        public AutoConnection(ConnectionFactory connectionFactory, int maxConnectionAttempts, int reconnectDelay, DisconnectedDelegate disconnectHandler, ConnectedDelegate connectHandler)
        {
            this.SetRequiredMembers(connectionFactory, maxConnectionAttempts, reconnectDelay);
            this.disconnectHandler = disconnectHandler;
            this.connectHandler = connectHandler;
        }

        public AutoConnection(ConnectionFactory connectionFactory, int maxConnectionAttempts, int reconnectDelay, System.Threading.ThreadPriority priority)
        {
            Thread.CurrentThread.Priority = priority;
            this.SetRequiredMembers(connectionFactory, maxConnectionAttempts, reconnectDelay);
        }

        public AutoConnection(ConnectionFactory connectionFactory, int maxConnectionAttempts, int reconnectDelay, System.Threading.ThreadPriority priority, DisconnectedDelegate disconnectHandler, ConnectedDelegate connectHandler)
        {
            Thread.CurrentThread.Priority = priority;
            this.SetRequiredMembers(connectionFactory, maxConnectionAttempts, reconnectDelay);
            this.disconnectHandler = disconnectHandler;
            this.connectHandler = connectHandler;
        }

        /// <summary>
        /// Sets things that are required for Autoconnection to do things
        /// </summary>
        /// <param name="connectionFactory"></param>
        /// <param name="maxConnectionAttempts"></param>
        /// <param name="reconnectDelay"></param>
        private void SetRequiredMembers(ConnectionFactory connectionFactory, int maxConnectionAttempts, int reconnectDelay)
        {
            this.connectionFactory = connectionFactory;
            this.maxConnectionAttempts = maxConnectionAttempts;
            this.reconnectDelay = reconnectDelay;
        }    

        private void ConnectAndUtilize()
        {

            using (IConnection connection = this.connectionFactory.CreateConnection())
            {
                this.connectionAttempt = 0;

                if (this.connectHandler != null)
                    this.connectHandler(this);

                using (IModel model = connection.CreateModel())
                {
                    LOG.DebugFormat("Connection established and model created [Model: {0}]", model);

                    this.modelCallbackHandler(this, model);
                    LOG.Debug("Finished with model operations");
                    
                }
            }

            if (this.disconnectHandler != null)
                this.disconnectHandler(this);
        }

        public void Utilize()
        {
            this.running = true;
            while (this.running) 
            {
                try
                {
                    this.ConnectAndUtilize();
                    this.running = false; // ConnectAndUtilize released control, meaning it was successfully and completely utilized
                }
                catch (SocketException ex) // Couldn't connect because host couldn't be found or the network connection was lost
                {
                    this.HandleConnectionError(ex);
                }
                catch (BrokerUnreachableException ex) // Couldn't connect to the broker
                {
                    this.HandleConnectionError(ex);
                }
                catch (System.IO.IOException ex)
                {
                    // This is APPEARING to throw when the Broker is unavailable, with or without an inner SocketException.
                    // Since it's basically a frame read error, it's handled as a connection error
                    this.HandleConnectionError(ex);
                }
                catch (OperationInterruptedException ex)
                {
                    this.HandleConnectionError(ex); // Shucks, either the connection or model was lost.
                }
                catch (ChannelClosedException ex)
                {
                    this.HandleConnectionError(ex);
                }
                catch (Exception ex)
                {
                    // Bail
                    LOG.Error("A (soon to be) unhandled exception occured", ex);
                    throw ex;
                }
            }
        }

        public void StopAutoConnecting()
        {
            this.running = false; // When the handler gets released, it will automatically break out of the main while loop in utilize, exiting out of the auto connection
        }
    }
}
