/*
 * Builds the argument block for a VXI-11 core-channel device write: the link, two timeouts, flags
 * and the message bytes wrapped in a MessageBlock. ToBytes writes them in a fixed order into a
 * buffer of exactly FrameLength bytes.
 */
using System;
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;
using DorvaVan.Models.VXI11.RPCProgramParams.Modules;

namespace DorvaVan.Models.VXI11.RPCProgramParams.CallParams
{
    internal class VXI11CoreDeviceWrite : CallFrameBase, IFrame
    {
        /// <summary>
        /// This is 16 fixed bytes plus whatever the message block reports. Data must be set before
        /// this is read.
        /// </summary>
        public int FrameLength => 16 + Data.FrameLength;
        public int LinkID { get; set; }
        public int IOTimeout { get; set; } //millisecond
        public int LockTimeout { get; set; } //millisecond
        public Flags Flags { get; set; }
        public MessageBlock Data { get; set; }
        /// <summary>
        /// The parameterless form leaves Data and Flags unset, so both must be assigned before
        /// serializing.
        /// </summary>
        public VXI11CoreDeviceWrite()
        {
        }

        /// <summary>
        /// The message bytes are wrapped in a MessageBlock. Timeouts default to 5000 ms and 1000
        /// ms.
        /// </summary>
        public VXI11CoreDeviceWrite(int lid, byte[] messageBytes, Flags flags, int ioTimeout = 5000, int lockTimeout = 1000)
        {
            this.LinkID = lid;
            this.IOTimeout = ioTimeout;
            this.LockTimeout = lockTimeout;
            this.Data = new MessageBlock(messageBytes);
            this.Flags = flags;
        }

        public override byte[] ToBytes(bool isLittleEndian = true)
        {
            byte[] pkg = new byte[FrameLength];
            Span<byte> span = pkg.AsSpan();
            int byteOffSet = 0;

            TryWriteBytes(span, ref byteOffSet, this.LinkID, isLittleEndian);
            TryWriteBytes(span, ref byteOffSet, this.IOTimeout, isLittleEndian);
            TryWriteBytes(span, ref byteOffSet, this.LockTimeout, isLittleEndian);
            TryWriteBytes(span, ref byteOffSet, this.Flags, isLittleEndian);
            // The variable-length message block goes last, after all the fixed-size fields.
            TryWriteBytes(span, ref byteOffSet, this.Data, isLittleEndian);

            return pkg;
        }
    }
}
