/*
 * Packs three booleans into a 4-byte word at bits 0, 3 and 7, and unpacks them again.
 */
using DorvaVan.Models.VXI11.Interfaces;

namespace DorvaVan.Models.VXI11.RPCProgramParams.Modules
{
    /// <summary>
    /// Channel messaging flags for VXI-11 transceiver
    /// </summary>
    internal class Flags : IFrame
    {
        // Bit mask definitions
        private const int WaitLockMask = 1;// 1<<0
        private const int EOISetMask = 8; // 1 << 3
        private const int TerminationCharSetMask = 128;  // 1 << 7

        /// <summary>
        /// 是否等待锁定
        /// </summary>
        public bool WaitLock { get; set; }

        /// <summary>
        /// 是否设置EOI终止字符
        /// </summary>
        public bool EOISet { get; set; }

        /// <summary>
        /// 是否设置终止字符
        /// </summary>
        public bool TerminationCharSet { get; set; }

        public int FrameLength => 4;

        /// <summary>
        /// Bits outside the three masks are dropped: 0x89 sets all three flags, and 0x02 sets none.
        /// </summary>
        public static Flags Decode(int raw)
        {
            return new Flags
            {
                WaitLock = (raw & WaitLockMask) != 0,
                EOISet = (raw & EOISetMask) != 0,
                TerminationCharSet = (raw & TerminationCharSetMask) != 0
            };
        }

        /// <summary>
        /// Example: with only EOISet true the word is 8, written as 00 00 00 08 when the flag is
        /// true on a little-endian host.
        /// </summary>
        public byte[] ToBytes(bool isLittleEndian = true)
        {
            uint flags = 0;

            if (WaitLock)
                flags |= WaitLockMask;
            if (EOISet)
                flags |= EOISetMask;
            if (TerminationCharSet)
                flags |= TerminationCharSetMask;

            // A uint yields 4 bytes, matching FrameLength.
            var raw = BitConverter.GetBytes(flags);
            if (isLittleEndian)
            {
                Array.Reverse(raw);
            }
            return raw;
        }
    }
}
