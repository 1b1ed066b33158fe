using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using RabbitMQ.Client;
using Xunit;

namespace BackOffice.Tests
{
    public class ProducerTests
    {
        private const string Exchange = "store.stockmovements";

        public ProducerTests()
        {
            PosDatabase.Reset();
            PosDatabase.Execute("INSERT INTO WebStockMovement (Payload, Created, SourceDocumentId, SourceDocumentTypeId, Processed) VALUES ('first', GETDATE(), 11, 31, 0), ('second', GETDATE(), 12, 31, 0)");
        }

        [Fact]
        public void Main_PublishesBacklogInIdOrderWithStoreHeader_AndMarksRowsProcessed()
        {
            using (var connection = new ConnectionFactory { Uri = new Uri("amqp://guest:guest@localhost:5672/") }.CreateConnection())
            using (var model = connection.CreateModel())
            {
                model.QueuePurge(Exchange);

                Assert.Equal(0, RunProducer(Exchange));

                foreach (var expected in new[] { "{\"WebStockMovementId\":1,\"Payload\":\"first\",", "{\"WebStockMovementId\":2,\"Payload\":\"second\"," })
                {
                    var message = model.BasicGet(Exchange, true);
                    var body = Encoding.UTF8.GetString(message.Body.ToArray());
                    Assert.StartsWith(expected, body);
                    Assert.DoesNotContain("Processed", body);
                    Assert.Equal("1", Encoding.UTF8.GetString((byte[])message.BasicProperties.Headers["storedb"]));
                }
                Assert.Null(model.BasicGet(Exchange, true));
            }
            Assert.Equal(2, PosDatabase.Count("WebStockMovement WHERE Processed = 1 AND ProcessedToQueue IS NOT NULL"));
        }

        [Fact]
        public void Main_ExchangeMissing_FailsAndMarksNoRow()
        {
            Assert.Equal(1, RunProducer("no.such.exchange"));

            Assert.Equal(0, PosDatabase.Count("WebStockMovement WHERE Processed = 1"));
        }

        // Runs the program from a copy of its folder, as a scheduled task would, with the exchange name set.
        private static int RunProducer(string exchange)
        {
            var source = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../003_RabbitMQStoreProducerApp/src/RabbitMQ_StoreProducer_App/bin/Debug/net48"));
            var folder = Path.Combine(Path.GetTempPath(), "producer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var settings = Path.Combine(folder, "appsettings.config");
            File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"" + Exchange + "\"", "\"" + exchange + "\""));
            using (var process = Process.Start(new ProcessStartInfo("mono", "RabbitMQStoreProducer_App.exe") { WorkingDirectory = folder, UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(60000));
                return process.ExitCode;
            }
        }
    }
}
