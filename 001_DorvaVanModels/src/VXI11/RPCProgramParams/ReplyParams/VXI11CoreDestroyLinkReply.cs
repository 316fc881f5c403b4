using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;

namespace DorvaVan.Models.VXI11.RPCProgramParams.ReplyParams
{
    /// <summary>
    /// The reply holds only a 4-byte error code.
    /// </summary>
    internal class VXI11CoreDestroyLinkReply : ReplyFrameBase, IReplyMessage
    {
        /// <summary>
        /// Error code returned by the device
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }

        public VXI11CoreDestroyLinkReply() { }
        /// <summary>
        /// Initialize VXI11 Destroy Link Reply
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="isLittleEndian"></param>
        /// <exception cref="ArgumentException"></exception>
        public VXI11CoreDestroyLinkReply(byte[] raw, bool isLittleEndian = true)
        {
            if (raw.Length < 4)
            {
                throw new ArgumentException("Raw data must be at least 8 bytes long.");
            }
            var span = raw.AsSpan();
            var offset = 0;
            // Undefined codes are kept as raw enum values, not rejected.
            ErrorCode = TryReadEnum<ErrorCode>(span, ref offset, isLittleEndian);
        }

        /// <summary>
        /// Decode Destroy Link Reply from raw byte array
        /// </summary>
        public static VXI11CoreDestroyLinkReply Decode(byte[] raw, bool isLittleEndian = true)
        {
            return new VXI11CoreDestroyLinkReply(raw, isLittleEndian);
        }
    }
}
