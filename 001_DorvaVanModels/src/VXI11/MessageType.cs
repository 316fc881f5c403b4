/*
 * Message direction in an RPC header: a call is 0, a reply is 1.
 */
namespace DorvaVan.Models.VXI11
{
    public enum MessageType
    {
        Call = 0, Reply = 1
    }
}
