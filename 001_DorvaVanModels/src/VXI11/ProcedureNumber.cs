/*
 * RPC procedure numbers, set explicitly, for port lookup, link handling and device I/O.
 */
namespace DorvaVan.Models.VXI11
{
    public enum ProcedureNumber
    {
        GetPort = 3,
        CreatLink = 10,
        DeviceWrite = 11,
        DeviceRead = 12,
        DestroyLink = 23,
        DestroyInstrChannel = 26
    }
}
