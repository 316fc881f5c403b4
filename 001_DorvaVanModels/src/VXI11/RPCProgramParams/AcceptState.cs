/*
 * Accept states a reply can carry. Success is zero, and each other value names why an accepted
 * call failed.
 */
namespace DorvaVan.Models.VXI11.RPCProgramParams
{
    public enum AcceptState
    {
        Success = 0,
        ProgramUnavailable = 1,
        ProgramVersionMismatch = 2,
        ProcedureUnavailable = 3,
        GarbageArguments = 4,
        SystemError = 5,
        AuthenticationError = 6,
        AuthenticationRejected = 7,
        AuthenticationFailed = 8
    }
}
