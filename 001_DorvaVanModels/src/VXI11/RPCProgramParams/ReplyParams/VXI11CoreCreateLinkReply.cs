using System.Buffers.Binary;
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;

namespace DorvaVan.Models.VXI11.RPCProgramParams.ReplyParams
{
    /// <summary>
    /// Create_Link response structure for VXI-11 protocol
    /// </summary>
    internal class VXI11CoreCreateLinkReply : ReplyFrameBase, IReplyMessage
    {
        /// <summary>
        /// Four 4-byte fields in order: error code, link id, abort port, maximum receive size.
        /// </summary>
        public const int LENGTH = 16;
        /// <summary>
        /// Error code returned by the device
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// Link ID assigned by the device
        /// </summary>
        public int LinkID { get; private set; }

        /// <summary>
        /// Abort port for communication with controller
        /// </summary>
        public int AbortPort { get; private set; }


        /// <summary>
        /// Maximum packet size for message communications
        /// </summary>
        public int MaximumReceiveSize { get; private set; }

        public VXI11CoreCreateLinkReply() { }

        /// <summary>
        /// Initialize VXI11 Create Link Reply
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="isLittleEndian"></param>
        /// <exception cref="ArgumentException"></exception>
        public VXI11CoreCreateLinkReply(byte[] raw, bool isLittleEndian = true)
        {
            // This check ensures all four reads below stay in bounds. Shorter input throws here
            // instead of inside a slice.
            if (raw.Length < LENGTH)
            {
                throw new ArgumentException($"Raw data must be at least {LENGTH} bytes long.");
            }

            var span = raw.AsSpan();
            var offset = 0;
            // An unknown error value still converts through Enum.ToObject, so undefined codes are
            // kept rather than rejected.
            ErrorCode = TryReadEnum<ErrorCode>(span,ref offset,isLittleEndian);

            LinkID = TryReadInt32(span, ref offset, isLittleEndian);
            AbortPort = TryReadInt32(span, ref offset, isLittleEndian);
            MaximumReceiveSize = TryReadInt32(span, ref offset, isLittleEndian);
        }

        /// <summary>
        /// Decode Create Link Reply from raw byte array
        /// </summary>
        public static VXI11CoreCreateLinkReply Decode(byte[] raw, bool isLittleEndian = true)
        {
            return new VXI11CoreCreateLinkReply(raw, isLittleEndian);
        }
    }
}
