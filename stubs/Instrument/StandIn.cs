/*
 * Instrument stand-in (not the real analyser): serves one ScpiEngine on 127.0.0.1 as the analyser
 * would, through an ONC RPC port mapper on TCP 111, a VXI-11 core channel, a line-based socket
 * with a login, and a serial line. The RPC messages are read and written here with plain
 * big-endian integers, apart from the project's own frame classes.
 */
using System.Buffers.Binary;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Instrument
{
    public sealed class StandIn : IDisposable
    {
        private const int PortMapper = 100000, CoreChannel = 395183, TcpProtocol = 6;
        private const int Success = 0, ProgramUnavailable = 1, ProcedureUnavailable = 3;
        private const int InvalidLinkIdentifier = 4, IOTimeout = 15;
        private const int EndFlag = 8, ReasonRequestCount = 1, ReasonEnd = 4;

        /// <summary>
        /// The port mapper listens on TCP only, while a standard ONC RPC port mapper on port 111
        /// also answers over UDP.
        /// </summary>
        private readonly TcpListener _portMapper = new(IPAddress.Loopback, 111);
        private readonly TcpListener _core;
        private readonly TcpListener _socket;
        private readonly List<IDisposable> _open = [];
        private readonly Dictionary<int, Link> _links = [];
        private int _nextLink;

        public ScpiEngine Engine { get; } = new();
        public string Password { get; }
        public int CorePort => ((IPEndPoint)_core.LocalEndpoint).Port;
        public int SocketPort => ((IPEndPoint)_socket.LocalEndpoint).Port;

        private sealed class Link
        {
            public MemoryStream Input { get; } = new();
            public byte[] Output { get; set; } = [];
            public int Sent { get; set; }
        }

        public StandIn(int corePort = 0, int socketPort = 10001, string password = "")
        {
            _core = new TcpListener(IPAddress.Loopback, corePort);
            _socket = new TcpListener(IPAddress.Loopback, socketPort);
            Password = password;
        }

        public void Start()
        {
            foreach (var listener in new[] { _portMapper, _core, _socket })
            {
                listener.Start();
                _open.Add(listener);
            }
            Accept(_portMapper, client => ServeRpc(client, PortMapperCall));
            Accept(_core, client => ServeRpc(client, CoreCall));
            Accept(_socket, ServeSocket);
        }

        /// <summary>
        /// Serves the engine on a serial device, such as one end of a socat pty pair.
        /// </summary>
        public void ServeSerial(string device)
        {
            var port = new SerialPort(device) { NewLine = "\n", Encoding = Encoding.Latin1 };
            port.Open();
            lock (_open) _open.Add(port);
            Run(() =>
            {
                while (true)
                {
                    var reply = Engine.Handle(port.ReadLine());
                    if (reply != null) port.Write(reply, 0, reply.Length);
                }
            });
        }

        public void Dispose()
        {
            lock (_open) _open.ForEach(item => item.Dispose());
        }

        private static void Run(Action work) => new Thread(() =>
        {
            try { work(); }
            catch (Exception ex) when (ex is IOException or SocketException or ObjectDisposedException or InvalidOperationException or OperationCanceledException) { }
        }) { IsBackground = true }.Start();

        private void Accept(TcpListener listener, Action<TcpClient> serve) => Run(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                lock (_open) _open.Add(client);
                Run(() => { using (client) serve(client); });
            }
        });

        /// <summary>
        /// Line based; OPEN "user" answers a challenge, and the next line answers ready when it is
        /// the password. Other lines go to the engine, with or without a login.
        /// </summary>
        private void ServeSocket(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.Latin1);
            bool passwordNext = false;
            while (reader.ReadLine() is { } line)
            {
                byte[]? reply;
                if (passwordNext)
                    reply = Encoding.ASCII.GetBytes(line == Password ? "ready\n" : "ERROR: access denied\n");
                else if (line.StartsWith("OPEN ", StringComparison.OrdinalIgnoreCase))
                    reply = Encoding.ASCII.GetBytes("AUTHENTICATE PASSWORD\n");
                else
                    reply = Engine.Handle(line);
                passwordNext = !passwordNext && line.StartsWith("OPEN ", StringComparison.OrdinalIgnoreCase);
                if (reply != null) stream.Write(reply);
            }
        }

        /// <summary>
        /// One record a call: xid, type, RPC version, program, version, procedure, credential and
        /// verifier, then the arguments. A call that is no version-2 call is denied.
        /// </summary>
        private static void ServeRpc(TcpClient client, Func<int, int, Xdr, List<byte>, int> dispatch)
        {
            var stream = client.GetStream();
            while (ReadRecord(stream) is { } record)
            {
                var call = new Xdr(record);
                int xid = call.Int(), type = call.Int(), version = call.Int();
                var reply = new List<byte>();
                Put(reply, xid);
                Put(reply, 1);
                if (type != 0 || version != 2)
                {
                    foreach (int value in new[] { 1, 0, 2, 2 }) Put(reply, value); // denied, RPC_MISMATCH 2..2
                }
                else
                {
                    int program = call.Int();
                    call.Int();
                    int procedure = call.Int();
                    call.Int(); call.Opaque(); call.Int(); call.Opaque();
                    var results = new List<byte>();
                    int accept = dispatch(program, procedure, call, results);
                    foreach (int value in new[] { 0, 0, 0, accept }) Put(reply, value); // accepted, AUTH_NULL
                    if (accept == Success) reply.AddRange(results);
                }
                var mark = new byte[4];
                BinaryPrimitives.WriteUInt32BigEndian(mark, 0x80000000u | (uint)reply.Count);
                stream.Write([.. mark, .. reply]);
            }
        }

        private int PortMapperCall(int program, int procedure, Xdr args, List<byte> results)
        {
            if (program != PortMapper) return ProgramUnavailable;
            // Only GETPORT (procedure 3) is served here. A port mapper as RFC 1833 defines it also
            // answers other procedures, among them the null procedure 0, which this stub reports
            // as unavailable.
            if (procedure != 3) return ProcedureUnavailable;
            int wanted = args.Int(), version = args.Int(), protocol = args.Int();
            Put(results, wanted == CoreChannel && version == 1 && protocol == TcpProtocol ? CorePort : 0);
            return Success;
        }

        private int CoreCall(int program, int procedure, Xdr args, List<byte> results)
        {
            if (program != CoreChannel) return ProgramUnavailable;
            lock (_links)
            {
                switch (procedure)
                {
                    case 10: // create_link
                        // The client id, lock flag, lock timeout and device name are read and
                        // ignored, so any device name opens a link and no lock is held. The reply
                        // gives abort port 0, where a VXI-11 device names its abort channel port.
                        args.Int(); args.Int(); args.Int(); args.Opaque();
                        _links[++_nextLink] = new Link();
                        foreach (int value in new[] { 0, _nextLink, 0, 1 << 20 }) Put(results, value);
                        return Success;
                    case 11: // device_write
                    {
                        var link = _links.GetValueOrDefault(args.Int());
                        // The lock and I/O timeouts of device_write are skipped. In device_read
                        // only the link id and size are read, and the timeouts, flags and termChar
                        // are ignored.
                        args.Int(); args.Int();
                        int flags = args.Int();
                        var data = args.Opaque();
                        link?.Input.Write(data);
                        if (link != null && (flags & EndFlag) != 0)
                        {
                            var reply = Engine.Handle(Encoding.Latin1.GetString(link.Input.ToArray()));
                            link.Input.SetLength(0);
                            if (reply != null) (link.Output, link.Sent) = (reply, 0);
                        }
                        Put(results, link == null ? InvalidLinkIdentifier : 0);
                        Put(results, link == null ? 0 : data.Length);
                        return Success;
                    }
                    case 12: // device_read
                    {
                        var link = _links.GetValueOrDefault(args.Int());
                        int size = args.Int();
                        int left = link == null ? 0 : link.Output.Length - link.Sent;
                        byte[] chunk = left > 0 ? link!.Output.AsSpan(link.Sent, Math.Min(size, left)).ToArray() : [];
                        if (link != null) link.Sent += chunk.Length;
                        // When nothing is left to send, the stub answers I/O timeout at once
                        // rather than waiting out the request's io_timeout as a VXI-11 device
                        // does.
                        Put(results, link == null ? InvalidLinkIdentifier : left == 0 ? IOTimeout : 0);
                        Put(results, left == 0 ? 0 : chunk.Length == left ? ReasonEnd : ReasonRequestCount);
                        Put(results, chunk.Length);
                        results.AddRange(chunk);
                        results.AddRange(new byte[(4 - chunk.Length % 4) % 4]);
                        return Success;
                    }
                    case 23: // destroy_link
                        Put(results, _links.Remove(args.Int()) ? 0 : InvalidLinkIdentifier);
                        return Success;
                    // Only procedures 10, 11, 12 and 23 exist here. The VXI-11 core channel also
                    // defines calls such as device_readstb, device_trigger and device_clear, which
                    // this stub reports as unavailable.
                    default:
                        return ProcedureUnavailable;
                }
            }
        }

        private static byte[]? ReadRecord(Stream stream)
        {
            var record = new MemoryStream();
            var mark = new byte[4];
            uint header;
            do
            {
                if (stream.ReadAtLeast(mark, 4, throwOnEndOfStream: false) < 4) return null;
                header = BinaryPrimitives.ReadUInt32BigEndian(mark);
                var fragment = new byte[header & 0x7FFFFFFF];
                stream.ReadExactly(fragment);
                record.Write(fragment);
            } while ((header & 0x80000000) == 0);
            return record.ToArray();
        }

        private static void Put(List<byte> target, int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            target.AddRange(bytes);
        }

        /// <summary>
        /// Reads XDR integers and opaque data in order.
        /// </summary>
        private sealed class Xdr(byte[] data)
        {
            private int _offset;

            public int Int()
            {
                int value = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(_offset));
                _offset += 4;
                return value;
            }

            public byte[] Opaque()
            {
                int length = Int();
                var value = data[_offset..(_offset + length)];
                _offset += (length + 3) & ~3;
                return value;
            }
        }
    }
}
