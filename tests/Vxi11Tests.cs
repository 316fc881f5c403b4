/*
 * Runs the VXI-11 connection layer against a loopback test instrument. The tests connect with port
 * 0 or with the instrument's core port, send SCPI commands, read back values and a binary trace,
 * search loopback for the core channel, and check which exception type each failure gives.
 * Settings sent by one test change the shared instrument's state. The last test builds an RPC
 * reply by hand and decodes it without using the network.
 */
using System.Buffers.Binary;
using System.Net;
using DorvaVan;
using DorvaVan.Exceptions;
using DorvaVan.Models;
using DorvaVan.Models.VXI11.RPCProgramParams;
using DorvaVan.Services;
using Instrument;
using Xunit;

namespace OSACommunicationAssistant.Tests
{
    public class Vxi11Tests
    {
        /// <summary>
        /// Shared instance, so all tests talk to the same instrument; only its CorePort is read
        /// here.
        /// </summary>
        private readonly StandIn _instrument = TestInstrument.Instance;

        [Fact]
        public void ConnectsThroughPortMapperAndQueries()
        {
            var service = new ConnectorService();
            service.Connect(ConnectionArgs.CreateVXI11("127.0.0.1", 0));
            Assert.True(service.IsConnected);

            Assert.Equal(ScpiEngine.Identity, service.Query("*IDN?"));
            // Center 1310 and 300 points set the shape of the trace that is read below.
            service.Send(ScpiEngine.CenterHeader + " 1310");
            service.Send(ScpiEngine.PointsHeader + " 300");
            Assert.Equal("1310", service.Query<string>(ScpiEngine.CenterHeader + "?"));

            var block = Assert.IsType<byte[]>(service.Query(ScpiEngine.TraceQuery));
            // 300 points at 4 bytes per float gives 1200 bytes.
            Assert.Equal(1200, block.Length);
            Assert.Equal(1310f, BitConverter.ToSingle(block, 0));
            // Offset 1196 is 299 × 4, the last point; 1609 is 1310 + 299.
            Assert.Equal(1609f, BitConverter.ToSingle(block, 1196));

            service.Disconnect();
            Assert.False(service.IsConnected);
            var ex = Assert.Throws<CorresponderException>(() => service.Query("*IDN?"));
            Assert.Equal(ExceptionType.NotConnected, ex.Type);
        }

        [Fact]
        public void ConnectsWithExplicitPortAndReadsInSmallBlocks()
        {
            var connector = new VXI11Connector();
            int blockSize = VXI11Connector.TCPReceiveBlockSize;
            // A 5-byte receive block makes the reply arrive over several reads. The setting is
            // static, so the finally block must restore it, or later tests would also read in
            // 5-byte pieces.
            VXI11Connector.TCPReceiveBlockSize = 5;
            try
            {
                connector.Connect(ConnectionArgs.CreateVXI11("127.0.0.1", _instrument.CorePort));
                Assert.Equal(ScpiEngine.Identity, connector.Query("*IDN?"));
            }
            finally
            {
                VXI11Connector.TCPReceiveBlockSize = blockSize;
                connector.Disconnect();
            }
        }

        [Fact]
        public void SearchFindsTheCoreChannelOnLoopback()
        {
            var found = new List<IPEndPoint>();
            ThreadPool.SetMinThreads(64, 64); // on Linux socket completions need pool threads, which the test host may hold
            // The callback may run on several threads at once, so adds to the list take a lock.
            ConnectorService.SearchVXI([IPAddress.Loopback], endPoint => { lock (found) found.Add(endPoint); });
            Assert.Equal([new IPEndPoint(IPAddress.Loopback, _instrument.CorePort)], found);
        }

        /// <summary>
        /// Nothing is expected on loopback port 1, so that case should fail to connect; a host
        /// string that can't be parsed should fail before any socket is opened.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1", 1, ExceptionType.ConnectionFaild)]
        [InlineData("not an address", 0, ExceptionType.InvalidAddress)]
        public void ConnectFailures(string ip, int port, ExceptionType expected)
        {
            var ex = Assert.Throws<CorresponderException>(() => new ConnectorService().Connect(ConnectionArgs.CreateVXI11(ip, port)));
            Assert.Equal(expected, ex.Type);
        }

        [Fact]
        public void QueryBeforeConnectIsRefused()
        {
            var ex = Assert.Throws<CorresponderException>(() => new ConnectorService().Query("*IDN?"));
            Assert.Equal(ExceptionType.NotConnected, ex.Type);
            // The connector used directly refuses too, not just the service.
            Assert.Equal(ExceptionType.NotConnected, Assert.Throws<CorresponderException>(() => new VXI11Connector().Send("*RST")).Type);
        }

        [Fact]
        public void ReadWithNothingPendingReportsTheDeviceError()
        {
            var connector = new VXI11Connector();
            connector.Connect(ConnectionArgs.CreateVXI11("127.0.0.1", 0));
            try
            {
                // Nothing has been sent, so the read gets the device's IOTimeout error back.
                var ex = Assert.Throws<CorresponderException>(() => connector.ReceiveRaw());
                Assert.Equal(ExceptionType.CommunicationError, ex.Type);
                Assert.Contains("IOTimeout", ex.Message);
            }
            finally
            {
                connector.Disconnect();
            }
        }

        [Fact]
        public void DeniedReplyThrows()
        {
            var reply = new byte[24];
            // These are big-endian ONC RPC words: xid 7, message type 1 (reply), reply status 1
            // (denied), reject status 0 left as zero (RPC mismatch), and a supported version range
            // of 2 to 2.
            foreach (var (offset, value) in new[] { (0, 7), (4, 1), (8, 1), (16, 2), (20, 2) })
                BinaryPrimitives.WriteInt32BigEndian(reply.AsSpan(offset), value);
            var frame = RPCReplyFrame.Decode(reply, hasFragmentHeader: false);
            Assert.Equal(7, frame.Xid);
            var ex = Assert.Throws<CorresponderException>(frame.ThrowIfError);
            Assert.Contains("Denied", ex.Message);
        }
    }
}
