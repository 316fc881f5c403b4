/*
 * Credential flavors for RPC headers; AuthNull, zero, carries no credentials.
 */
namespace DorvaVan.Models.VXI11.RPCProgramParams.Modules
{
    public enum FlavorType
    {
        AuthNull = 0,
        AuthUnix = 1,
        AuthShort = 2,
        AuthDes = 3,
    }
}
