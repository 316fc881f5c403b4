namespace DorvaVan.Models.VXI11.Interfaces
{
    /// <summary>
    /// Marks a reply body that RPCReplyFrame.DecodeMessage can build from its raw bytes.
    /// </summary>
    internal interface IReplyMessage
    {
    }
}
