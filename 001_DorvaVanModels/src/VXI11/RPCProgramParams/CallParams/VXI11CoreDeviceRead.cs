/*
 * Builds the argument block for a VXI-11 core-channel device read. Fields are set through the
 * constructor or the properties. ToBytes then writes them into a buffer of exactly FrameLength
 * bytes, in a fixed order and in the byte order the caller picks.
 */
using System;
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;
using DorvaVan.Models.VXI11.RPCProgramParams.Modules;

namespace DorvaVan.Models.VXI11.RPCProgramParams.CallParams
{
    internal class VXI11CoreDeviceRead : CallFrameBase, IFrame
    {
        /// <summary>
        /// The five 4-byte int fields take 20 bytes, and Flags adds its own length. Because of
        /// this, Flags must be set before FrameLength or ToBytes is read.
        /// </summary>
        public int FrameLength => 20 + Flags.FrameLength;
        public int LinkID { get; set; }
        public int ReadSize { get; set; }
        public int IOTimeout { get; set; }
        public int LockTimeout { get; set; }
        public Flags Flags { get; set; }
        public int TerminationChar { get; set; }

        /// <summary>
        /// The defaults are a line-feed terminator (0x0A), a 5000 ms I/O timeout and a 1000 ms lock
        /// timeout.
        /// </summary>
        public VXI11CoreDeviceRead(int linkID, int readSize, Flags flag, int termChar = 0x0A, int ioTimeout = 5000, int lockTimeout = 1000)
        {
            LinkID = linkID;
            ReadSize = readSize;
            IOTimeout = ioTimeout;
            LockTimeout = lockTimeout;
            Flags = flag;
            TerminationChar = termChar;
        }
        public VXI11CoreDeviceRead() { }

        public override byte[] ToBytes(bool isLittleEndian = true)
        {
            byte[] pkg = new byte[FrameLength];
            Span<byte> span = pkg.AsSpan();
            int byteOffSet = 0;

            // The offset is passed by ref so each write continues where the last one ended. The
            // order of these calls is the layout of the frame.
            TryWriteBytes(span, ref byteOffSet, this.LinkID, isLittleEndian);
            TryWriteBytes(span, ref byteOffSet, this.ReadSize, isLittleEndian);
            TryWriteBytes(span, ref byteOffSet, this.IOTimeout, isLittleEndian);
            TryWriteBytes(span, ref byteOffSet, this.LockTimeout, isLittleEndian);
            TryWriteBytes(span, ref byteOffSet, this.Flags, isLittleEndian);
            TryWriteBytes(span, ref byteOffSet, this.TerminationChar, isLittleEndian);

            return pkg;
        }

    }
}
