/*
 * Talks to a VXI-11 instrument with ONC RPC calls over TCP. Connect finds the core channel port,
 * opens a connection there and creates a link whose ID is carried by the later device_write,
 * device_read and destroy_link calls. Every call goes through Call, which sends a numbered
 * request, reads one record-marked reply through ReadRecord and decodes it, with timeouts and
 * broken connections mapped by ConnectorHelper.Io. GetCorePort also serves
 * ConnectorService.SearchVXI on many threads at once.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DorvaVan.Exceptions;
using DorvaVan.Interfaces;
using DorvaVan.Models;
using DorvaVan.Models.VXI11;
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams;
using DorvaVan.Models.VXI11.RPCProgramParams.CallParams;
using DorvaVan.Models.VXI11.RPCProgramParams.Modules;
using DorvaVan.Models.VXI11.RPCProgramParams.ReplyParams;

namespace DorvaVan.Services
{
    /// <summary>
    /// VXI-11 over ONC RPC: the port mapper gives the core channel's port, a link to "inst0" is
    /// created on it, and messages go through device_write and device_read.
    /// </summary>
    public class VXI11Connector : IConnector
    {
        /// <summary>
        /// Request size of each device_read (setting vxi-11_data_buffer_size).
        /// </summary>
        public static int TCPReceiveBlockSize { get; set; } = 1024;

        private const int PortMapperPort = 111;
        private const int Timeout = 5000;
        /// <summary>
        /// Shared by every instance and raised with Interlocked, so the parallel probes of
        /// SearchVXI each get their own transaction ID.
        /// </summary>
        private static int _xid;

        private TcpClient? _client;
        private NetworkStream? _stream;
        private int _linkID;

        public bool IsConnected => _stream != null;

        public EndOfTerminal EOT => EndOfTerminal.LineFeed;

        private NetworkStream Stream => _stream ?? throw new CorresponderException(ExceptionType.NotConnected, "Not connected.");

        public void Connect(ConnectionArgs address)
        {
            var ip = ConnectorHelper.ParseIP(address.Address);
            // A port of 0 asks the port mapper on port 111, and GetCorePort answers 0 when no core
            // channel is registered there.
            int port = address.Port != 0 ? address.Port : GetCorePort(ip, Timeout);
            if (port == 0)
                throw new CorresponderException(ExceptionType.ConnectionFaild, $"No VXI-11 core channel is registered at {ip}.");

            var client = ConnectorHelper.OpenTcp(ip, port, Timeout);
            try
            {
                // The link is created before the connection is stored, so a failed link leaves
                // IsConnected false, and the catch below disposes the connection.
                var reply = Call<VXI11CoreCreateLinkReply>(client.GetStream(), ProgramNumber.CoreChannel, ProcedureNumber.CreatLink, new VXI11CoreCreateLink(Environment.ProcessId));
                if (reply.ErrorCode != ErrorCode.NoError)
                    throw new CorresponderException(ExceptionType.CommunicationError, $"VXI11Error,Create link failed with error code: {reply.ErrorCode}");
                _linkID = reply.LinkID;
            }
            catch
            {
                client.Dispose();
                throw;
            }
            _client = client;
            _stream = client.GetStream();
        }

        public void Disconnect()
        {
            if (_stream == null) return;
            try
            {
                // Even when destroy_link fails, the finally drops the connection and clears the
                // fields, while the failure still reaches the caller.
                Call<VXI11CoreDestroyLinkReply>(_stream, ProgramNumber.CoreChannel, ProcedureNumber.DestroyLink, new VXI11CoreDestroyLink(_linkID));
            }
            finally
            {
                _client?.Dispose();
                _client = null;
                _stream = null;
            }
        }

        public void Send(string message)
        {
            var data = Encoding.ASCII.GetBytes(message + EOT.ToText());
            // The whole message, line feed included, goes out in one device_write with EOISet in
            // its flags.
            Call<VXI11CoreDeviceWriteReply>(Stream, ProgramNumber.CoreChannel, ProcedureNumber.DeviceWrite, new VXI11CoreDeviceWrite(_linkID, data, new Flags { EOISet = true })).ThrowIfError();
        }

        public string Receive() => ConnectorHelper.ToText(ReceiveRaw());

        /// <summary>
        /// Repeats device_read until the reply's reason says End.
        /// </summary>
        public byte[] ReceiveRaw()
        {
            var data = new List<byte>();
            VXI11CoreDeviceReadReply reply;
            do
            {
                // Each read asks for at most TCPReceiveBlockSize bytes. With the default of 1024,
                // a 2500-byte reply needs at least three reads before a reply's reason has End
                // set.
                reply = Call<VXI11CoreDeviceReadReply>(Stream, ProgramNumber.CoreChannel, ProcedureNumber.DeviceRead, new VXI11CoreDeviceRead(_linkID, TCPReceiveBlockSize, new Flags()));
                reply.ThrowIfError();
                data.AddRange(reply.Data.Contents);
            } while (!reply.Reason.End);
            return data.ToArray();
        }

        public object Query(string command)
        {
            Send(command);
            return ConnectorHelper.ToReply(ReceiveRaw());
        }

        /// <summary>
        /// Asks the port mapper for the TCP port of the core channel; 0 when it has none.
        /// </summary>
        internal static int GetCorePort(IPAddress ip, int timeout)
        {
            using var client = ConnectorHelper.OpenTcp(ip, PortMapperPort, timeout);
            // The port mapper is called as version 2, while the core channel calls use the default
            // version 1; the using declaration closes the mapper connection after this one call.
            return Call<GetportResponse>(client.GetStream(), ProgramNumber.Portmap, ProcedureNumber.GetPort, Getport.Default, 2).Port;
        }

        private static T Call<T>(NetworkStream stream, ProgramNumber program, ProcedureNumber procedure, IFrame parameters, int version = 1) where T : IReplyMessage
        {
            var call = new RemoteProcedureCall(Interlocked.Increment(ref _xid), program, procedure, parameters, version);
            return ConnectorHelper.Io(() =>
            {
                stream.Write(call.ToBytes());
                // ReadRecord has already removed the record marks, so the frame is decoded without
                // a fragment header.
                var reply = RPCReplyFrame.Decode(ReadRecord(stream), hasFragmentHeader: false);
                reply.ThrowIfError();
                return reply.DecodeMessage<T>();
            });
        }

        /// <summary>
        /// Joins the fragments of one record; each has a 4-byte mark whose top bit flags the last.
        /// </summary>
        private static byte[] ReadRecord(Stream stream)
        {
            var record = new MemoryStream();
            var mark = new byte[4];
            uint header;
            do
            {
                stream.ReadExactly(mark);
                header = BinaryPrimitives.ReadUInt32BigEndian(mark);
                // The low 31 bits give the fragment length, so a mark of 0x8000001C is a last
                // fragment of 28 bytes.
                var fragment = new byte[header & 0x7FFFFFFF];
                // If the connection closes partway through a fragment, ReadExactly throws
                // EndOfStreamException, an IOException, which Io reports as CommunicationError.
                stream.ReadExactly(fragment);
                record.Write(fragment);
            } while ((header & 0x80000000) == 0);
            return record.ToArray();
        }
    }
}
