using System;
using Xunit;

namespace BackOffice.Tests
{
    public class ConfigExtenderTests
    {
        [Fact]
        public void AppSettings_ReadsKeyFromConfigFileBesideProgram()
        {
            Assert.Equal("store.stock", ConfigExtender.ConfigExtender.AppSettings("ConfigExtenderTests.config", "RabbitMQExchangeName"));
        }

        [Fact]
        public void AppSettings_KeyMissingFromFile_Throws()
        {
            Assert.Throws<NullReferenceException>(() => ConfigExtender.ConfigExtender.AppSettings("ConfigExtenderTests.config", "NoSuchKey"));
        }
    }
}
