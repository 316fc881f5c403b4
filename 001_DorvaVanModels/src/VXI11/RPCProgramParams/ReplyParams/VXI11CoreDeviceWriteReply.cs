using DorvaVan.Exceptions;
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;

namespace DorvaVan.Models.VXI11.RPCProgramParams.ReplyParams
{
    /// <summary>
    /// 	Device_Write reply structure
    /// </summary>
    internal class VXI11CoreDeviceWriteReply : ReplyFrameBase, IReplyMessage
    {
        /// <summary>
        /// Error code followed by the confirmed byte count, 4 bytes each.
        /// </summary>
        public const int LENGTH = 8;
        /// <summary>
        /// Error code returned
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// Confirmed size of the data received
        /// </summary>
        public int ConfirmedSize { get; private set; }

        public VXI11CoreDeviceWriteReply() { }

        /// <summary>
        /// Initialize VXI11 Device Write Reply
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="isLittleEndian"></param>
        /// <exception cref="ArgumentException"></exception>
        public VXI11CoreDeviceWriteReply(byte[] raw, bool isLittleEndian = true)
        {
            // Checking the length up front keeps both reads below within bounds.
            if (raw.Length < LENGTH)
            {
                throw new ArgumentException($"Raw data must be at least {LENGTH} bytes long.");
            }

            var span = raw.AsSpan();
            var offset = 0;
            ErrorCode = TryReadEnum<ErrorCode>(span, ref offset, isLittleEndian);
            // The number of bytes the device accepted, which may be fewer than were sent.
            ConfirmedSize = TryReadInt32(span, ref offset, isLittleEndian);
        }

        /// <summary>
        /// Only the error code is checked. A short ConfirmedSize does not raise an error here.
        /// </summary>
        public void ThrowIfError()
        {
            if (ErrorCode != ErrorCode.NoError)
            {
                throw new CorresponderException(ExceptionType.CommunicationError, $"VXI11Error,Write operation failed with error code: {ErrorCode}");
            }
        }

        /// <summary>
        /// Decode Device Write Reply from raw byte array
        /// </summary>
        public static VXI11CoreDeviceWriteReply Decode(byte[] raw, bool isLittleEndian = true)
        {
            return new VXI11CoreDeviceWriteReply(raw, isLittleEndian);
        }
    }
}
