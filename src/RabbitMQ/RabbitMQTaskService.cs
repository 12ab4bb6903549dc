using System;
using System.Configuration;
using System.Text;
using Newtonsoft.Json;
using RabbitMQ.Client;

namespace ZalveNo.RabbitMQ
{
    /// <summary>
    /// Wysyła komunikaty o wykonaniu zadań do RabbitMQ
    /// </summary>
    public class RabbitMQTaskService
    {
        private readonly bool _persistent;
        private readonly IConnection _connection;
        private readonly IModel _channel;

        /// <summary>
        /// Loads the server settings from appSettings into RabbitMqConfiguration and opens a
        /// connection and a channel with them; persistent marks the published messages.
        /// </summary>
        public RabbitMQTaskService(bool persistent)
        {
            _persistent = persistent;

            RabbitMqConfiguration.HostName = ConfigurationManager.AppSettings["HostName"];
            RabbitMqConfiguration.UserName = ConfigurationManager.AppSettings["UserName"];
            RabbitMqConfiguration.Password = ConfigurationManager.AppSettings["Password"];
            RabbitMqConfiguration.Exchange = ConfigurationManager.AppSettings["Exchange"];
            RabbitMqConfiguration.RoutingKey = ConfigurationManager.AppSettings["RoutingKey"];

            var factory = new ConnectionFactory()
            {
                HostName = RabbitMqConfiguration.HostName,
                UserName = RabbitMqConfiguration.UserName,
                Password = RabbitMqConfiguration.Password,
                Port = RabbitMqConfiguration.Port,
                RequestedConnectionTimeout = TimeSpan.FromMilliseconds(RabbitMqConfiguration.RequestedConnectionTimeout),
            };
            _connection = factory.CreateConnection();
            _channel = _connection.CreateModel();
        }

        /// <summary>
        /// Publishes the task, its response, the worker, the database configuration and the
        /// release as one UTF-8 JSON message.
        /// </summary>
        public void SendTaskExecutionMessage(WelbelioWorkflowTaskDetails task, WelbelioWorkflowTaskResponse response,
            string workerName, string dataBaseConfigurationName, WelbelioWorkflowTaskRelease release)
        {
            var json = JsonConvert.SerializeObject(new
            {
                Task = task,
                Response = response,
                WorkerName = workerName,
                DataBaseConfigurationName = dataBaseConfigurationName,
                Release = release,
            });

            var properties = _channel.CreateBasicProperties();
            properties.Persistent = _persistent;
            _channel.BasicPublish(RabbitMqConfiguration.Exchange, RabbitMqConfiguration.RoutingKey, properties,
                Encoding.UTF8.GetBytes(json));
        }

        public void Close()
        {
            _channel.Close();
            _connection.Close();
        }
    }
}
