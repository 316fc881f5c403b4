/*
 * Error numbers for VXI-11 device operations. Each value is set explicitly and the list has gaps,
 * so reordering or adding members must keep every listed number unchanged.
 */
namespace DorvaVan.Models.VXI11
{
    public enum ErrorCode
    {
        NoError = 0,
        SyntaxError = 1,
        DeviceNotAccessibel = 3,
        InvalidLinkIdentifier = 4,
        ParameterError = 5,
        ChannelNotEstablished = 6,
        OperationNotSupported = 8,
        OutOfResources = 9,
        DeviceLockedByAnotherLink = 11,
        NoLockHeldByThisLink = 12,
        IOTimeout = 15,
        IOError = 17,
        InvalidAddress = 21,
        Abort = 23,
        ChannelAlreadyEstablished = 29
    }
}
