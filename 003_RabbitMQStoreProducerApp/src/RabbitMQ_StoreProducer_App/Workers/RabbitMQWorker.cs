/*
 * Publishes spooled stock movements one at a time to the configured exchange and waits for each
 * broker confirm. It then marks each row processed through BacklogWorker and removes it from the
 * caller's list, so any items left afterwards were not published.
 */
using RabbitMQStoreProducer_App.DTO;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Framing;
using ConfigExtender;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using RabbitMQStoreProducer_App.Helpers;
using RabbitMQStoreProducer_App.Classes;


namespace RabbitMQStoreProducer_App.Workers
{
    class RabbitMQWorker
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(RabbitMQWorker));
        public static void PostToRBMQBatch(List<WebStockMovement> spoolList, IModel model)
        {
            try
            {
                // Walks from the end so that RemoveAt(counter) never shifts an index not yet
                // visited; with three items, removing index 2 leaves indexes 0 and 1 in place.
                for (int counter = spoolList.Count - 1; counter >= 0; counter--)
                {
                    // When the channel is closed the item is skipped and stays in the list.
                    if (model.IsOpen)
                    {
                        byte[] messageBodyBytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(spoolList[counter]));
                        // The store ID travels as UTF-8 text bytes in the storedb header.
                        byte[] headerByte = Encoding.UTF8.GetBytes(Store.storeID.ToString());

                        log.Debug("Post header storedb : " + Store.storeID.ToString());
                        log.Debug("Post body : " + JsonConvert.SerializeObject(spoolList[counter]));

                        IBasicProperties basicProperties = model.CreateBasicProperties();
                        basicProperties.Headers = new Dictionary<string, object>();
                        basicProperties.Headers.Add("storedb", headerByte);
                         
                        model.BasicPublish(ConfigExtender.ConfigExtender.AppSettings("appsettings.config", "RabbitMQExchangeName"), "", basicProperties,  messageBodyBytes);

                        // Throws if the broker does not confirm within ten seconds, so that record
                        // is neither marked processed nor removed.
                        model.WaitForConfirmsOrDie(new TimeSpan(0, 0, 10));                                       

                        log.Debug(string.Format("Processed WebStockMovementId: {0}", spoolList[counter].WebStockMovementId));

                        //mark the log as processed
                        BacklogWorker.SetRecordProcessed(spoolList[counter].WebStockMovementId);

                        //remove item off list
                        spoolList.RemoveAt(counter);
                        
                    }
                }

                log.Debug("Post Complete");
            }
            catch (Exception ex)
            {
                log.Error("Failed to post", ex);
                // Rethrown after logging so Program sets exit code 1.
                throw;
            }
        }
    }
}
