/*
 * Row shape for a logged table change with its old and new values; JsonIgnore keeps DateProcessed
 * out of JSON output.
 */
using System;

namespace RabbitMQStoreProducer_App.DTO
{
    public class DMLLogs
    {
        public long DMLLogID { get; set; }
        public string TableName { get; set; }
        public DateTime DateCreated { get; set; }
        public string OldValues { get; set; }
        public string NewValues { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public DateTime DateProcessed { get; set; }
    }
}
