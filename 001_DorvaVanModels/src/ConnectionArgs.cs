namespace DorvaVan.Models
{
    /// <summary>
    /// What a connector needs to reach an instrument: the kind, the address (IP, GPIB address or
    /// COM name), the port and, per kind, the serial settings or the socket login.
    /// </summary>
    public class ConnectionArgs
    {
        public ConnectionType Type { get; private set; }
        public string Address { get; private set; } = string.Empty;
        /// <summary>
        /// VXI-11: 0 asks the port mapper. Socket: -1 when the given text is no number.
        /// </summary>
        public int Port { get; private set; }
        public int Baudrate { get; private set; }
        public string Parity { get; private set; } = "None";
        public string Handshaking { get; private set; } = "None";
        public string? SocketUserName { get; private set; }
        public string? SocketPassword { get; private set; }

        public static ConnectionArgs CreateVXI11(string ip, int port) =>
            new() { Type = ConnectionType.VXI11, Address = ip, Port = port };

        public static ConnectionArgs CreateGPIB(string address) =>
            new() { Type = ConnectionType.GPIB, Address = address };

        public static ConnectionArgs CreateRS232(string com, int baudrate, string parity, string handshaking) =>
            new() { Type = ConnectionType.SerialPort, Address = com, Baudrate = baudrate, Parity = parity, Handshaking = handshaking };

        public static ConnectionArgs CreateSocket(string ip, string port, string? userName, string? password) =>
            new()
            {
                Type = ConnectionType.Socket,
                Address = ip,
                Port = int.TryParse(port, out var number) ? number : -1,
                SocketUserName = userName,
                SocketPassword = password
            };
    }
}
