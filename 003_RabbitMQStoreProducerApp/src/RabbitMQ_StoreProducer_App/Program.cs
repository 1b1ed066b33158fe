/*
 * Sets up log4net, then opens a RabbitMQ connection and channel from the RabbitMQUri setting. It
 * turns on publisher confirms and hands the channel to BacklogWorker.ProcessBackLog; any exception
 * is logged and the exit code set to 1.
 */
using RabbitMQStoreProducer_App.Helpers;
using RabbitMQ;
using RabbitMQ.Client;
using RabbitMQ.Client.Framing;
using RabbitMQStoreProducer_App.DTO;
using RabbitMQStoreProducer_App.Workers;
using ConfigExtender;
using System.Data.SqlClient;
using Dapper;

namespace RabbitMQStoreProducer_App
{
    class Program
    {        
        static private void Main(string[] args)
        {
            // Runs first so the loggers used below have their configuration.
            log4net.Config.XmlConfigurator.Configure();
            try
            {
                var factory = new ConnectionFactory { Uri = new System.Uri(ConfigExtender.ConfigExtender.AppSettings("appsettings.config", "RabbitMQUri")) };
                using (var connection = factory.CreateConnection())
                using (var model = connection.CreateModel())
                {
                    // Needed before RabbitMQWorker's WaitForConfirmsOrDie calls on this channel.
                    model.ConfirmSelect();
                    BacklogWorker.ProcessBackLog(model);
                }
            }
            catch (System.Exception ex)
            {
                loggers.LogErrorMessage("Failed to publish the stock movements", ex);
                System.Environment.ExitCode = 1;
            }
        }
    }
}
