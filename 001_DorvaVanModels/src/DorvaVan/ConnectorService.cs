using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DorvaVan.Exceptions;
using DorvaVan.Interfaces;
using DorvaVan.Models;
using DorvaVan.Services;

namespace DorvaVan
{
    /// <summary>
    /// The one connection of the process: it picks the connector of the args' ConnectionType and
    /// hands every send and query to it. Also searches for VXI-11 and GPIB instruments.
    /// </summary>
    public class ConnectorService
    {
        private const int SearchTimeout = 500;

        public static ConnectorService Instance { get; } = new ConnectorService();

        private IConnector? _connector;

        public bool IsConnected => _connector?.IsConnected == true;

        private IConnector Connector => _connector ?? throw new CorresponderException(ExceptionType.NotConnected, "Not connected.");

        /// <summary>
        /// Drops an earlier connection first.
        /// </summary>
        public void Connect(ConnectionArgs args)
        {
            Disconnect();
            IConnector connector = args.Type switch
            {
                ConnectionType.VXI11 => new VXI11Connector(),
                ConnectionType.GPIB => new GPIBConnector(),
                ConnectionType.SerialPort => new SerialPortConnector(),
                ConnectionType.Socket => new SocketConnector(),
                _ => throw new CorresponderException(ExceptionType.NotImplemented, $"Unknown connection type: {args.Type}")
            };
            connector.Connect(args);
            _connector = connector;
        }

        public void Disconnect()
        {
            var connector = _connector;
            _connector = null;
            connector?.Disconnect();
        }

        public void Send(string command) => Connector.Send(command);

        /// <summary>
        /// The reply as a string, or as byte[] for a definite-length block.
        /// </summary>
        public object Query(string command) => Connector.Query(command);

        public T? Query<T>(string command) => Query(command) is T reply ? reply : default;

        /// <summary>
        /// This machine's IPv4 addresses on interfaces that are up, loopback left out.
        /// </summary>
        public static List<IPAddress> GetLocalIP() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Select(unicast => unicast.Address)
                .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip))
                .ToList();

        /// <summary>
        /// Probes hosts 1-254 of each address's /24 network in parallel; each host whose port
        /// mapper names a core channel port is reported. Returns when every probe has ended.
        /// </summary>
        public static void SearchVXI(IEnumerable<IPAddress> localIPs, Action<IPEndPoint> onDetected)
        {
            var probes = localIPs
                .SelectMany(ip => Enumerable.Range(1, 254).Select(host =>
                {
                    var bytes = ip.GetAddressBytes();
                    bytes[3] = (byte)host;
                    return new IPAddress(bytes);
                }))
                .Distinct()
                .Select(host => new Thread(() =>
                {
                    try
                    {
                        int port = VXI11Connector.GetCorePort(host, SearchTimeout);
                        if (port != 0) onDetected(new IPEndPoint(host, port));
                    }
                    catch (Exception)
                    {
                        // no port mapper answered there
                    }
                }) { IsBackground = true })
                .ToList();
            probes.ForEach(probe => probe.Start());
            probes.ForEach(probe => probe.Join());
        }

        /// <summary>
        /// VISA resource names of the GPIB instruments, such as GPIB0::7::INSTR.
        /// </summary>
        public static IEnumerable<string> SearchGPIB() => GPIBConnector.FindResources();
    }
}
