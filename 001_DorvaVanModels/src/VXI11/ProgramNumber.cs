/*
 * RPC program numbers, one for the port mapper and one for each VXI-11 channel.
 */
namespace DorvaVan.Models.VXI11
{
    public enum ProgramNumber
    {
        Portmap = 100000,
        CoreChannel = 395183,
        AbortChannel = 395184,
        InerruptChannel = 395185
    }
}
