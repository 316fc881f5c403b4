using DorvaVan.Exceptions;
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;
using DorvaVan.Models.VXI11.RPCProgramParams.Modules;

namespace DorvaVan.Models.VXI11.RPCProgramParams.ReplyParams
{
    /// <summary>
    /// Layout: 4-byte error code, 4-byte reason flags, then a length-prefixed data block starting
    /// at byte 8.
    /// </summary>
    internal class VXI11CoreDeviceReadReply : ReplyFrameBase, IReplyMessage
    {
        /// <summary>
        /// Error code returned by the device
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }


        /// <summary>
        /// Reason for ending the read operation
        /// </summary>
        public ReplyReason Reason { get; private set; }


        public MessageBlock Data { get; private set; }

        public VXI11CoreDeviceReadReply() { }

        /// <summary>
        /// Initialize VXI11 Device Read Reply
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="isLittleEndian"></param>
        /// <exception cref="ArgumentException"></exception>
        public VXI11CoreDeviceReadReply(byte[] raw, bool isLittleEndian = true)
        {
            // 8 bytes cover the error code and reason. The data block needs at least 4 more bytes,
            // and MessageBlock.Decode fails if they are missing.
            if (raw.Length < 8)
            {
                throw new ArgumentException("Raw data must be at least 8 bytes long.");
            }
            var span = raw.AsSpan();
            var offset = 0;
            ErrorCode = TryReadEnum<ErrorCode>(span, ref offset, isLittleEndian);
            // The reason is read with its default byte order, regardless of isLittleEndian.
            Reason = new ReplyReason(span.Slice(offset, 4));
            //元数据
            Data = MessageBlock.Decode(span[8..]);
        }

        /// <summary>
        /// Decode Device Read Reply from raw byte array
        /// </summary>
        public static VXI11CoreDeviceReadReply Decode(byte[] raw, bool isLittleEndian = true)
        {
            return new VXI11CoreDeviceReadReply(raw, isLittleEndian);
        }

        /// <summary>
        /// Any nonzero error code fails, even when data was returned.
        /// </summary>
        internal void ThrowIfError()
        {
            if (ErrorCode != ErrorCode.NoError)
            {
                throw new CorresponderException(ExceptionType.CommunicationError, $"VXI11Error,Read operation failed with error code: {ErrorCode}");
            }
        }
    }
}
