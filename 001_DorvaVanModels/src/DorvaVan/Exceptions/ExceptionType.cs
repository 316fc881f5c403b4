/*
 * Failure kinds a CorresponderException carries in its Type; the constructor that takes only an
 * Exception sets Unknown.
 */
namespace DorvaVan.Exceptions
{
    /// <summary>
    /// Exception Enums
    /// </summary>
    public enum ExceptionType
    {
        NotConnected,
        NotImplemented,
        InvalidAddress,
        InvalidWire,
        InvalidResponse,
        Timeout,
        Unknown,
        ConnectionFaild,
        CommunicationError,
    }
}
