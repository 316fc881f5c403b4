using System.Net;
using System.Net.Sockets;
using System.Text;
using DorvaVan.Exceptions;
using DorvaVan.Models;

namespace DorvaVan.Services
{
    /// <summary>
    /// What the connectors share: opening a TCP connection, reading one message, turning a reply
    /// into text or block bytes, and mapping I/O failures to CorresponderException.
    /// </summary>
    internal static class ConnectorHelper
    {
        public static IPAddress ParseIP(string? address) =>
            IPAddress.TryParse(address, out var ip)
                ? ip
                : throw new CorresponderException(ExceptionType.InvalidAddress, $"Invalid IP address: {address}");

        /// <summary>
        /// Refused, unreachable or unanswered within the timeout → ConnectionFaild.
        /// </summary>
        public static TcpClient OpenTcp(IPAddress ip, int port, int timeout)
        {
            var client = new TcpClient { ReceiveTimeout = timeout, SendTimeout = timeout };
            try
            {
                if (!client.ConnectAsync(ip, port).Wait(timeout))
                    throw new TimeoutException("No answer.");
                return client;
            }
            catch (Exception ex)
            {
                client.Dispose();
                throw new CorresponderException(ExceptionType.ConnectionFaild, $"Cannot connect to {ip}:{port}. {ex.GetBaseException().Message}");
            }
        }

        public static string ToText(this EndOfTerminal eot) => eot switch
        {
            EndOfTerminal.LineFeed => "\n",
            EndOfTerminal.CarriageReturn => "\r",
            EndOfTerminal.LineFeedCarriageReturn => "\n\r",
            _ => string.Empty
        };

        public static string ToText(byte[] raw) => Encoding.ASCII.GetString(raw).TrimEnd('\r', '\n');

        /// <summary>
        /// An IEEE 488.2 definite-length block (#, digit count, length, bytes) gives its bytes;
        /// any other reply gives its text.
        /// </summary>
        public static object ToReply(byte[] raw)
        {
            if (raw.Length > 2 && raw[0] == '#' && raw[1] is >= (byte)'1' and <= (byte)'9')
            {
                int digits = raw[1] - '0';
                if (raw.Length >= 2 + digits
                    && int.TryParse(Encoding.ASCII.GetString(raw, 2, digits), out int length)
                    && raw.Length >= 2 + digits + length)
                {
                    return raw[(2 + digits)..(2 + digits + length)];
                }
            }
            return ToText(raw);
        }

        /// <summary>
        /// Reads one message up to its line feed; a definite-length block is read by its length,
        /// since its bytes may hold a line feed.
        /// </summary>
        public static byte[] ReadMessage(Func<int> readByte)
        {
            var message = new List<byte>();
            int Next()
            {
                int value = readByte();
                if (value < 0)
                    throw new CorresponderException(ExceptionType.CommunicationError, "The instrument closed the connection.");
                message.Add((byte)value);
                return value;
            }

            int b = Next();
            if (b == '#' && (b = Next()) is >= '1' and <= '9')
            {
                int length = 0;
                for (int i = b - '0'; i > 0; i--)
                    length = length * 10 + Next() - '0';
                for (; length > 0; length--)
                    Next();
                b = Next();
            }
            while (b != '\n')
                b = Next();
            return message.ToArray();
        }

        /// <summary>
        /// Runs an I/O step: a timeout → Timeout, a broken connection → CommunicationError.
        /// </summary>
        public static T Io<T>(Func<T> step)
        {
            try
            {
                return step();
            }
            catch (Exception ex) when (ex is TimeoutException || ex.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
            {
                throw new CorresponderException(ExceptionType.Timeout, $"Timeout. {ex.Message}");
            }
            catch (Exception ex) when (ex is IOException or SocketException or InvalidOperationException)
            {
                throw new CorresponderException(ExceptionType.CommunicationError, ex.Message);
            }
        }
    }
}
