/*
 * Declares the broker objects a bot needs by registering a model callback on an AutoConnection.
 * The four-argument constructor registers a callback that declares the exchange and a queue and
 * binds them; the two-argument one registers a callback that only declares the exchange. Declare
 * just calls Utilize on the connection; the declarations themselves live in the registered
 * callback.
 */
using RabbitMQ.Client;
using System.Collections.Generic;

namespace Torlador.HighAvailabilityMessaging.Bots.FileTransfer
{
    public class MQRequisites
    {
        private string exchangeName;
        private string queueName;
        private string routingKey;

        private Utilities.AutoConnection autoConnection;

        // Used by Power Sender Bot
        public MQRequisites(Utilities.AutoConnection autoConnection, string exchangeName, string queueName, string routingKey)
        {
            this.exchangeName = exchangeName;
            this.queueName = queueName;
            this.routingKey = routingKey;

            this.autoConnection = autoConnection;
            // Assignment replaces any callback the connection already had, so one connection
            // serves one MQRequisites.
            this.autoConnection.ModelCallbackHandler = new Utilities.AutoConnection.ModelCallbackDelegate(IssueDeclarationAndBind);
        }

        // Used by power listener bot for target listening
        public MQRequisites(Utilities.AutoConnection autoConnection, string exchangeName)
        {
            this.exchangeName = exchangeName;
            this.autoConnection = autoConnection;
            // Queue name and routing key stay null on this path.
            this.autoConnection.ModelCallbackHandler = new Utilities.AutoConnection.ModelCallbackDelegate(IssueDeclarationWithoutBind);
        }

        public string ExchangeName
        {
            get { return exchangeName; }
        }

        public string QueueName
        {
            get { return queueName; }
        }

        public string RoutingKey
        {
            get { return routingKey; }
        }

        public Utilities.AutoConnection AutoConnection
        {
            get { return autoConnection; }
        }
        private void IssueDeclarationAndBind(Utilities.AutoConnection sender, IModel model)
        {
            model.ExchangeDeclare(exchangeName, ExchangeType.Topic, true);
            // The exchange is a durable topic exchange; the queue is durable, not exclusive and
            // not auto-deleted.
            model.QueueDeclare(queueName, true, false, false, null);
            model.QueueBind(queueName, exchangeName, routingKey, new Dictionary<string, object>());
            // The second binding uses the queue name as a routing key, so messages published with
            // either the configured key or the queue's own name reach this queue.
            model.QueueBind(queueName, exchangeName, queueName, new Dictionary<string, object>());
        }

        private void IssueDeclarationWithoutBind(Utilities.AutoConnection sender, IModel model)
        {
            model.ExchangeDeclare(exchangeName, ExchangeType.Topic, true);
        }

        public void Declare()
        {
            autoConnection.Utilize();
        }
    }
}
