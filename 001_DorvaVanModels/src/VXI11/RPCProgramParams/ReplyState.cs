/*
 * Reply status showing whether the server accepted or denied a call.
 */
namespace DorvaVan.Models.VXI11.RPCProgramParams
{
    public enum ReplyState { MessageAccepted = 0, MessageDenied = 1 }
}
