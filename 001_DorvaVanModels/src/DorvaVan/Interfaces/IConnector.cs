/*
 * Common surface for a link opened from ConnectionArgs: it sends text, receives text or raw bytes,
 * runs queries and exposes IsConnected and the terminator EOT.
 */
namespace DorvaVan.Interfaces
{
    internal interface IConnector
    {
        void Connect(DorvaVan.Models.ConnectionArgs address);
        void Disconnect();
        bool IsConnected { get; }
        void Send(string message);
        string Receive();
        byte[] ReceiveRaw();
        object Query(string command);
        DorvaVan.Models.EndOfTerminal EOT { get; }
    }
}
