using System;
using System.Collections.Generic;
using System.Linq;
using RabbitMQ.Client;
using ConfigExtender;
using RabbitMQStoreProducer_App.DTO;
using Dapper;
using System.Data.SqlClient;
using RabbitMQStoreProducer_App.Helpers;
using System.Data;

namespace RabbitMQStoreProducer_App.Workers
{
    public class BacklogWorker
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(BacklogWorker));     
        /// <summary>
        /// Shared static state: GetBackLog replaces it, and PostToRBMQBatch removes each item once
        /// it is published.
        /// </summary>
        public static List<WebStockMovement> spoolList = new List<WebStockMovement>();
       
        public static void ProcessBackLog(IModel model)
        {
            try
            {
                //first get current backlog
                GetBackLog();

                // An empty backlog publishes nothing.
                if(spoolList.Count != 0)
                {
                    //order the list by id so the records are processed in the order they occured
                    spoolList = spoolList.OrderByDescending(x => x.WebStockMovementId).ToList();

                    // Sorted descending because the batch walks from the last index down. Ids are
                    // therefore published lowest first, and RemoveAt always takes the tail.
                    RabbitMQWorker.PostToRBMQBatch(spoolList, model);
                }              
            }
            catch (Exception ex)
            {
                log.Error("Failed to process back log.", ex);
                throw;
            }
        }

        public static void SetRecordProcessed(long recordID)
        {
            try
            {
                using (var conn = new SqlConnection(ConfigHelper.connectionString))
                {
                    DynamicParameters param = new DynamicParameters();
                    param.Add("@WebStockMovementId", recordID); 
                    // Runs ProcessLogProc as text with the id bound to @WebStockMovementId.
                    // Failures rethrow, so the batch stops before the next message.
                    conn.Execute(ConfigExtender.ConfigExtender.AppSettings("appsettings.config", "ProcessLogProc"), param, commandType: CommandType.Text, commandTimeout: int.MaxValue);

                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to set record as processed.", ex);
                throw;
            }
        }
      
        private static void GetBackLog()
        {
            try
            {
                using (var conn = new SqlConnection(ConfigHelper.connectionString))
                {       
                    // Replaces spoolList rather than appending to it, so earlier contents are
                    // dropped.
                    spoolList = conn.Query<WebStockMovement>(ConfigHelper.GetExtendedConfigSetting("appsettings.config", "BacklogQuery"),buffered:true, commandType:CommandType.Text, commandTimeout:int.MaxValue).ToList();
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to retrieve back log.", ex);
                throw;
            }
        }  
    }
}
