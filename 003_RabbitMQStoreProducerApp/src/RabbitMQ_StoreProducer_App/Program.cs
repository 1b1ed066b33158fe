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
          
        }
    }
}
