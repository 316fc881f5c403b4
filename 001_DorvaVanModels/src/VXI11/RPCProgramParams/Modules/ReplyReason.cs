/*
 * Decodes a 4-byte reason word into three flags (RequestCount at bit 0, Char at bit 1, End at bit
 * 2) and keeps the full value in ReasonCode. It can be built from an int, an array or a span, and
 * ToBytes writes ReasonCode back out.
 */
using System.Buffers.Binary;
using DorvaVan.Models.VXI11.Interfaces;

namespace DorvaVan.Models.VXI11.RPCProgramParams.Modules
{
    /// <summary>
    /// ReplyReason structure for VXI-11 protocol
    /// </summary>
    internal class ReplyReason : IFrame
    {
        private const int REQCNT_MASK = 1;
        private const int CHR_MASK = 2;
        private const int END_MASK = 4;

        /// <summary>
        /// 是否接收到结束标识（EOI or length==0）
        /// </summary>
        public bool End { get; private set; }

        /// <summary>
        ///  是否接收到终止字符（termChar）
        /// </summary>
        public bool Char { get; private set; }
        /// <summary>
        ///  是否达到请求的数据量
        /// </summary>
        public bool RequestCount { get; private set; }

        public int ReasonCode { get; private set; }

        public int FrameLength => 4;

        /// <summary>
        /// Example: reason 5 sets End and RequestCount but not Char; any higher bits remain only in
        /// ReasonCode.
        /// </summary>
        public ReplyReason(int reason)
        {
            ReasonCode = reason;
            End = (reason & END_MASK) != 0;
            Char = (reason & CHR_MASK) != 0;
            RequestCount = (reason & REQCNT_MASK) != 0;
        }

        /// <summary>
        /// Only the first 4 bytes are read, and the caller's array is left as it is.
        /// </summary>
        public ReplyReason(byte[] reasonByte, bool isLittleEndian = true)
        {
            // Shorter input throws before any field is set.
            if (reasonByte.Length < 4)
            {
                throw new ArgumentException("Reason byte array must be at least 4 bytes long.");
            }

            // True reads big-endian; false uses BitConverter.ToInt32, which reads in host order.
            ReasonCode = isLittleEndian
                ? BinaryPrimitives.ReadInt32BigEndian(reasonByte)
                : BitConverter.ToInt32(reasonByte, 0);

            End = (ReasonCode & END_MASK) != 0;
            Char = (ReasonCode & CHR_MASK) != 0;
            RequestCount = (ReasonCode & REQCNT_MASK) != 0;
        }

        public ReplyReason(ReadOnlySpan<byte> reasonByte, bool isLittleEndian = true)
        {
            if (reasonByte.Length < 4)
            {
                throw new ArgumentException("Reason byte array must be at least 4 bytes long.");
            }
            // Here a false flag reads little-endian explicitly, whereas the array constructor
            // reads in host order.
            byte[] raw = reasonByte.Slice(0, 4).ToArray();
            ReasonCode = isLittleEndian
                ? BinaryPrimitives.ReadInt32BigEndian(raw)
                : BinaryPrimitives.ReadInt32LittleEndian(raw);
            End = (ReasonCode & END_MASK) != 0;
            Char = (ReasonCode & CHR_MASK) != 0;
            RequestCount = (ReasonCode & REQCNT_MASK) != 0;
        }

        /// <summary>
        /// Returns host-order bytes, reversed when the flag is true, so on a little-endian host
        /// this round-trips through the constructors when the same flag is used.
        /// </summary>
        public byte[] ToBytes(bool isLittleEndian = true)
        {
            var raw = BitConverter.GetBytes(ReasonCode);
            if (isLittleEndian)
            {
                Array.Reverse(raw);
            }
            return raw;
        }
    }
}
