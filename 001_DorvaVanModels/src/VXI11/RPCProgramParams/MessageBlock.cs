/*
 * Holds a byte block encoded as a 4-byte length followed by the contents, zero-padded to a
 * multiple of 4. Decode reverses this by reading the length and copying that many bytes. Text
 * access goes through ASCII.
 */
using DorvaVan.Models.VXI11.Interfaces;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Text;

namespace DorvaVan.Models.VXI11.RPCProgramParams
{
    public class MessageBlock : IFrame
    {
        public int Length => Contents.Length;

        public byte[] Contents { get; set; }

        public string ContentsString
        {
            get => Encoding.ASCII.GetString(Contents);
            set => Contents = Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// Rounds the length up to a multiple of 4: 5 bytes give (5+3)&amp;~3 = 8, so 12 bytes in
        /// all; an empty block takes 4.
        /// </summary>
        public int FrameLength => 4 + ((Length + 3) & ~3);

        public MessageBlock(string contents)
        {
            ContentsString = contents;
        }

        public MessageBlock(byte[] content)
        {
            Contents = content;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ReverseBytes(Span<byte> bytes)
        {
            bytes.Reverse();
        }

        public byte[] ToBytes(bool isLittleEndian = true)
        {
            var totalLength = FrameLength;
            // A new array is zero-filled, which supplies the padding bytes.
            byte[] result = new byte[totalLength];
            var resultSpan = result.AsSpan();

            var offset = 0;

            BitConverter.TryWriteBytes(resultSpan.Slice(offset, sizeof(int)), Length);
            if(isLittleEndian) ReverseBytes(resultSpan.Slice(offset, sizeof(int)));
            offset += 4;

            Contents.CopyTo(resultSpan.Slice(offset, Length));

            return result;
        }

        /// <summary>
        /// The length is always read big-endian, with no flag. Padding after the contents is
        /// skipped, and the range throws if raw is shorter than 4 plus the length.
        /// </summary>
        public static MessageBlock Decode(byte[] raw)
        {
            var span = raw.AsSpan();

            // 读取前4字节表示数据长度
            uint contentLength = BinaryPrimitives.ReadUInt32BigEndian(span.Slice(0, 4));

            // 提取实际内容（跳过前4字节长度）
            byte[] contentArray = raw[4..(4 + (int)contentLength)];

            return new MessageBlock(contentArray);
        }

        public static MessageBlock Decode(ReadOnlySpan<byte> raw)
        {
            // 读取前4字节表示数据长度
            uint contentLength = BinaryPrimitives.ReadUInt32BigEndian(raw.Slice(0, 4));

            // 提取实际内容（跳过前4字节长度）
            byte[] contentArray = raw.Slice(4, (int)contentLength).ToArray();
            return new MessageBlock(contentArray);
        }
    }
}
