/*
 * Transport protocol for a port lookup; 6 is the IP protocol number for TCP.
 */
namespace DorvaVan.Models.VXI11.RPCProgramParams.CallParams
{
    public enum ProtoType
    {
        TCP = 6
    }
}
