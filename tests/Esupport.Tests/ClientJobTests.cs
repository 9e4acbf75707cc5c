using Torritix.SupportAssist.Client.Plugin.Esupport.Models;
using Xunit;

namespace Esupport.Tests
{
    public class ClientJobTests
    {
        [Fact]
        public void IsAliveAnswersWithTheEditionsClientVersionAndType()
        {
            var response = Assert.IsType<EsupportIsAliveServiceResponse>(TestAgent.Methods.CallServiceMethod("clientservice", "isalive", new Dictionary<string, string>()));

            Assert.True(response.isAlive);
            Assert.True(response.success);
            Assert.Equal("10.0.58.0", response.clientVersion);
            Assert.Equal("SAConsumer", response.Type);
            Assert.Equal("7QK2XW3", response.serviceTag);
            Assert.Equal(TestAgent.Data.DeviceDetails.OperatingSystem, response.OSName);
        }
    }
}
