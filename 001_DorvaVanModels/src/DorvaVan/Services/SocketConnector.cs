/*
 * Speaks a line-based protocol over TCP. Connect checks the address and port, opens the connection
 * through ConnectorHelper.OpenTcp with a 5000 ms timeout, and keeps the client, its stream and a
 * buffered reader over that stream. Send writes ASCII text ending in a line feed, and ReceiveRaw
 * reads one message through ConnectorHelper.ReadMessage.
 */
using System.Net.Sockets;
using System.Text;
using DorvaVan.Exceptions;
using DorvaVan.Interfaces;
using DorvaVan.Models;

namespace DorvaVan.Services
{
    /// <summary>
    /// Line-based TCP socket: each message ends with EOT, and each reply is read up to it.
    /// </summary>
    public class SocketConnector : IConnector
    {
        private const int Timeout = 5000;

        private TcpClient? _client;
        private NetworkStream? _stream;
        private BufferedStream? _input;

        public bool IsConnected => _stream != null;

        public EndOfTerminal EOT => EndOfTerminal.LineFeed;

        public void Connect(ConnectionArgs address)
        {
            var ip = ConnectorHelper.ParseIP(address.Address);
            // CreateSocket stores -1 for a port that is not a number, so such text is rejected
            // here, along with 0 and values above 65535.
            if (address.Port is < 1 or > 65535)
                throw new CorresponderException(ExceptionType.InvalidAddress, "Invalid port number.");
            _client = ConnectorHelper.OpenTcp(ip, address.Port, Timeout);
            _stream = _client.GetStream();
            // ReadMessage pulls one byte per call, so the buffer keeps each byte from becoming its
            // own read on the socket.
            _input = new BufferedStream(_stream);
        }

        public void Disconnect()
        {
            // Disposing the client also closes its stream; clearing the fields turns IsConnected
            // false and makes later calls throw NotConnected.
            _client?.Dispose();
            _client = null;
            _stream = null;
            _input = null;
        }

        public void Send(string message)
        {
            var stream = _stream ?? throw new CorresponderException(ExceptionType.NotConnected, "Not connected.");
            ConnectorHelper.Io(() =>
            {
                stream.Write(Encoding.ASCII.GetBytes(message + EOT.ToText()));
                return true;
            });
        }

        public string Receive() => ConnectorHelper.ToText(ReceiveRaw());

        public byte[] ReceiveRaw()
        {
            var input = _input ?? throw new CorresponderException(ExceptionType.NotConnected, "Not connected.");
            return ConnectorHelper.Io(() => ConnectorHelper.ReadMessage(input.ReadByte));
        }

        /// <summary>
        /// Always reads a reply, so a command without '?' (such as a login line) gets its answer.
        /// </summary>
        public object Query(string command)
        {
            Send(command);
            return ConnectorHelper.ToReply(ReceiveRaw());
        }
    }
}
