/*
 * Reads the store's ID from the database using a query text from appsettings.config, run through
 * Dapper on a connection built from ConfigHelper.connectionString. RabbitMQWorker puts this ID in
 * each message header.
 */
using Dapper;
using RabbitMQStoreProducer_App.Helpers;
using System;
using System.Data.SqlClient;
using System.Linq;


namespace RabbitMQStoreProducer_App.Classes
{
    class Store
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Store));

        //Retrieves the storeid from the database - Assuming there is only one record 
        public static long storeID
        {
            get
            {
                // Each read of storeID opens a new connection and runs the query again, with no
                // caching.
                return  RetrieveStoreID();
            }
        }
        private static long RetrieveStoreID()
        {
            // Stays 0 when the query throws or returns no rows, because FirstOrDefault yields 0
            // for an empty long sequence.
            long storeId = 0;

            try
            {
                using (var conn = new SqlConnection(ConfigHelper.connectionString))
                {
                    storeId = conn.Query<long>(ConfigExtender.ConfigExtender.AppSettings("appsettings.config","StoreIDQuery"), buffered: true).FirstOrDefault();
                }
            }
            catch(Exception ex)
            {
                log.Error("Failed to retrieve store id",ex);
            }
            
            return storeId;
        }
    }
}
