/*
 * Base for reply decoders that read 4-byte fields at a running offset. Each call advances the
 * offset, so fields are read in the order they sit in the buffer.
 */
using System.Buffers.Binary;
using System.Runtime.CompilerServices;

namespace DorvaVan.Models.VXI11.RPCProgramParams.FrameBase
{
    internal abstract class ReplyFrameBase
    {
        /// <summary>
        /// A true flag reads big-endian, which mirrors what CallFrameBase writes on a little-endian
        /// host.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected int TryReadInt32(ReadOnlySpan<byte> span, ref int offset, bool isLittleEndian)
        {
            var output = isLittleEndian
                ? BinaryPrimitives.ReadInt32BigEndian(span.Slice(offset, sizeof(int)))
                : BinaryPrimitives.ReadInt32LittleEndian(span.Slice(offset, sizeof(int)));
            offset += sizeof(int);
            return output;
        }

        /// <summary>
        /// The int is cast to T without checking that it names a defined member of T.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T TryReadEnum<T>(ReadOnlySpan<byte> span, ref int offset, bool isLittleEndian) where T : Enum
        {
            var output = isLittleEndian
                 ? BinaryPrimitives.ReadInt32BigEndian(span.Slice(offset, 4))
                 : BinaryPrimitives.ReadInt32LittleEndian(span.Slice(offset, 4));
            offset += sizeof(int);
            return (T)Enum.ToObject(typeof(T), output);
        }
    }
}
