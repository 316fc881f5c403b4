using DorvaVan;
using DorvaVan.Exceptions;
using DorvaVan.Models;
using Instrument;
using Xunit;

namespace OSACommunicationAssistant.Tests
{
    /// <summary>
    /// Through the VISA stand-in, whose GPIB address 7 is the instrument stand-in's socket side
    /// (test.runsettings).
    /// </summary>
    public class GpibTests
    {
        private readonly StandIn _instrument = TestInstrument.Instance;

        [Fact]
        public void SearchListsTheConfiguredResources()
        {
            Assert.Equal(["GPIB0::7::INSTR"], ConnectorService.SearchGPIB());
        }

        [Fact]
        public void ConnectsQueriesAndDisconnects()
        {
            var service = new ConnectorService();
            service.Connect(ConnectionArgs.CreateGPIB("7"));
            Assert.True(service.IsConnected);
            service.Send(ScpiEngine.CenterHeader + " 1550.5");
            Assert.Equal("1550.5", service.Query(ScpiEngine.CenterHeader + "?"));
            service.Disconnect();
            Assert.False(service.IsConnected);
        }

        [Fact]
        public void AddressWithNoDeviceIsInvalid()
        {
            var ex = Assert.Throws<CorresponderException>(() => new ConnectorService().Connect(ConnectionArgs.CreateGPIB("3")));
            Assert.Equal(ExceptionType.InvalidAddress, ex.Type);
        }
    }
}
