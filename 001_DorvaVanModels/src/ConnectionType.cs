namespace DorvaVan.Models
{
    /// <summary>
    /// Transport used to reach an instrument.
    /// </summary>
    public enum ConnectionType
    {
        GPIB,
        SerialPort,
        Socket,
        VXI11
    }

    /// <summary>
    /// Terminator added to or expected on text messages.
    /// </summary>
    public enum EndOfTerminal
    {
        None,
        LineFeed,
        CarriageReturn,
        LineFeedCarriageReturn
    }

}
