/*
 * Abstract base for call argument frames. It supplies ToBytes and helpers that write a value at a
 * running offset and then advance it, so subclasses encode their fields in sequence into one
 * preallocated span.
 */
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using DorvaVan.Models.VXI11.Interfaces;

namespace DorvaVan.Models.VXI11.RPCProgramParams.FrameBase
{
    internal abstract class CallFrameBase
    {
        public abstract byte[] ToBytes(bool isLittleEndian = true);

        /// <summary>
        /// Writes host-order bytes, then reverses them in place when the flag is true; on a
        /// little-endian host the value 1 becomes 00 00 00 01. The slice throws if fewer than 4
        /// bytes remain.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static void TryWriteBytes(Span<byte> span, ref int offset, int value, bool isLittleEndian)
        {
            BitConverter.TryWriteBytes(span.Slice(offset, sizeof(int)), value);
            if (isLittleEndian) span.Slice(offset, 4).Reverse();
            offset += sizeof(int);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static void TryWriteBytes(Span<byte> span, ref int offset, double value, bool isLittleEndian)
        {
            BitConverter.TryWriteBytes(span.Slice(offset, sizeof(double)), value);
            if (isLittleEndian) span.Slice(offset, 8).Reverse();
            offset += sizeof(double);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static void TryWriteBytes(Span<byte> span, ref int offset, float value, bool isLittleEndian)
        {
            BitConverter.TryWriteBytes(span.Slice(offset, sizeof(float)), value);
            if (isLittleEndian) span.Slice(offset, 4).Reverse();
            offset += sizeof(float);

        }
        /// <summary>
        /// Copies the nested frame's bytes into a slice of its declared FrameLength, so CopyTo
        /// throws if ToBytes returns more bytes than FrameLength.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static void TryWriteBytes(Span<byte> span, ref int offset, IFrame value, bool isLittleEndian)
        {
            int length = value.FrameLength;
            value.ToBytes(isLittleEndian).CopyTo(span.Slice(offset, length));
            offset += length;
        }
    }
}
