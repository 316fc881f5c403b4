/*
 * Talks to an instrument over a serial port. Connect builds and opens a SerialPort from the args,
 * Send writes a line ending in a line feed, and ReceiveRaw reads one message byte by byte through
 * ConnectorHelper.ReadMessage. I/O errors pass through ConnectorHelper.Io, so a read that runs
 * past the 5000 ms timeout surfaces as a Timeout CorresponderException.
 */
using System.IO.Ports;
using System.Text;
using DorvaVan.Exceptions;
using DorvaVan.Interfaces;
using DorvaVan.Models;

namespace DorvaVan.Services
{
    /// <summary>
    /// RS-232 through System.IO.Ports; messages end with EOT, replies are read up to it.
    /// </summary>
    public class SerialPortConnector : IConnector
    {
        private const int Timeout = 5000;

        private SerialPort? _port;

        public bool IsConnected => _port?.IsOpen == true;

        public EndOfTerminal EOT => EndOfTerminal.LineFeed;

        private SerialPort Port => _port ?? throw new CorresponderException(ExceptionType.NotConnected, "Not connected.");

        public void Connect(ConnectionArgs address)
        {
            SerialPort port;
            try
            {
                // Enum.Parse needs a member name such as "None" or "Even". An unknown name throws
                // ArgumentException, as a bad constructor argument does, and either is reported as
                // InvalidAddress.
                port = new SerialPort(address.Address, address.Baudrate, Enum.Parse<Parity>(address.Parity))
                {
                    Handshake = Enum.Parse<Handshake>(address.Handshaking),
                    NewLine = EOT.ToText(),
                    Encoding = Encoding.ASCII,
                    ReadTimeout = Timeout,
                    WriteTimeout = Timeout
                };
            }
            catch (ArgumentException ex)
            {
                throw new CorresponderException(ExceptionType.InvalidAddress, ex.Message);
            }
            try
            {
                port.Open();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
            {
                // When Open fails, the port is disposed and never reaches _port, so IsConnected
                // stays false.
                port.Dispose();
                throw new CorresponderException(ExceptionType.ConnectionFaild, $"Cannot open {address.Address}. {ex.Message}");
            }
            _port = port;
        }

        public void Disconnect()
        {
            _port?.Dispose();
            _port = null;
        }

        public void Send(string message)
        {
            // Port is read outside Io, so a missing connection throws NotConnected before any
            // write is tried.
            var port = Port;
            ConnectorHelper.Io(() =>
            {
                port.WriteLine(message);
                return true;
            });
        }

        public string Receive() => ConnectorHelper.ToText(ReceiveRaw());

        public byte[] ReceiveRaw()
        {
            var port = Port;
            return ConnectorHelper.Io(() => ConnectorHelper.ReadMessage(port.ReadByte));
        }

        public object Query(string command)
        {
            Send(command);
            return ConnectorHelper.ToReply(ReceiveRaw());
        }
    }
}
