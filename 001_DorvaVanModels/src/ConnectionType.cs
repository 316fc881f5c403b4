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

    /// <summary>
    /// Serial line rates; each value is the rate itself.
    /// </summary>
    public enum BaudrateType
    {
        B1200 = 1200,
        B2400 = 2400,
        B4800 = 4800,
        B9600 = 9600,
        B19200 = 19200,
        B38400 = 38400,
        B57600 = 57600,
        B115200 = 115200
    }

    /// <summary>
    /// Serial parity, named as System.IO.Ports.Parity.
    /// </summary>
    public enum ParityType
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }

    /// <summary>
    /// Serial flow control, named as System.IO.Ports.Handshake.
    /// </summary>
    public enum HandshakingType
    {
        None,
        XOnXOff,
        RequestToSend,
        RequestToSendXOnXOff
    }

    /// <summary>
    /// Login exchanges sent after a socket connection opens.
    /// </summary>
    public enum SocketVerificationProcedure
    {
        AQSeries
    }
}
