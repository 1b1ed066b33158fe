/*
 * Stock movement that RabbitMQWorker serializes as a message body; JsonIgnore keeps
 * ProcessedToQueue and Processed out, so only the other five properties are sent.
 */
using System;

namespace RabbitMQStoreProducer_App.DTO
{
    public class WebStockMovement
    {
        public long WebStockMovementId { get; set; }
        public string Payload { get; set; }
        public DateTime Created { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public DateTime ProcessedToQueue { get; set; }
        public long SourceDocumentId { get; set; }
        public long SourceDocumentTypeId { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool Processed { get; set; }
    }
}
