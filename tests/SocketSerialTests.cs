using System.Diagnostics;
using DorvaVan;
using DorvaVan.Exceptions;
using DorvaVan.Models;
using DorvaVan.Services;
using Instrument;
using Xunit;

namespace OSACommunicationAssistant.Tests
{
    public class SocketSerialTests
    {
        private readonly StandIn _instrument = TestInstrument.Instance;

        private ConnectorService ConnectSocket()
        {
            var service = new ConnectorService();
            service.Connect(ConnectionArgs.CreateSocket("127.0.0.1", _instrument.SocketPort.ToString(), "anonymous", TestInstrument.Password));
            return service;
        }

        [Fact]
        public void SocketQueriesTextAndBlocks()
        {
            var service = ConnectSocket();
            Assert.Equal(ScpiEngine.Identity, service.Query<string>("*IDN?"));
            // 8.625f is 0x410A0000: its bytes hold a line feed, so the block must be read by length
            service.Send(ScpiEngine.CenterHeader + " 8.625");
            service.Send(ScpiEngine.PointsHeader + " 3");
            var block = Assert.IsType<byte[]>(service.Query(ScpiEngine.TraceQuery));
            Assert.Equal(new[] { 8.625f, 9.625f, 10.625f }, Enumerable.Range(0, 3).Select(i => BitConverter.ToSingle(block, i * 4)));
            Assert.Equal(ScpiEngine.Identity, service.Query("*IDN?"));
            service.Disconnect();
        }

        [Theory]
        [InlineData(TestInstrument.Password, true)]
        [InlineData("wrong", false)]
        [InlineData("", false)]
        public void LoginAsVerificationSendsIt(string password, bool accepted)
        {
            var service = ConnectSocket();
            service.Query<string>("OPEN \"anonymous\"");
            var reply = service.Query<string>(password);
            Assert.Equal(accepted, reply!.Contains("ready"));
            service.Disconnect();
        }

        [Theory]
        [InlineData("1", ExceptionType.ConnectionFaild)]
        [InlineData("port", ExceptionType.InvalidAddress)]
        public void SocketConnectFailures(string port, ExceptionType expected)
        {
            var ex = Assert.Throws<CorresponderException>(() => new ConnectorService().Connect(ConnectionArgs.CreateSocket("127.0.0.1", port, null, null)));
            Assert.Equal(expected, ex.Type);
        }

        [Fact]
        public void SerialQueriesOverAPtyPairAndTimesOutWithoutAnswer()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            string instrumentEnd = Path.Combine(folder, "A"), programEnd = Path.Combine(folder, "B");
            using var socat = Process.Start("socat", $"pty,raw,echo=0,link={instrumentEnd} pty,raw,echo=0,link={programEnd}");
            try
            {
                for (int i = 0; i < 100 && !(File.Exists(instrumentEnd) && File.Exists(programEnd)); i++) Thread.Sleep(50);

                var connector = new SerialPortConnector();
                connector.Connect(ConnectionArgs.CreateRS232(programEnd, 9600, nameof(ParityType.None), nameof(HandshakingType.None)));
                var ex = Assert.Throws<CorresponderException>(() => connector.Query("*IDN?"));
                Assert.Equal(ExceptionType.Timeout, ex.Type);

                _instrument.ServeSerial(instrumentEnd);
                Assert.Equal(ScpiEngine.Identity, connector.Query("*IDN?"));
                connector.Disconnect();
                Assert.False(connector.IsConnected);
            }
            finally
            {
                socat.Kill();
            }
        }
    }
}
