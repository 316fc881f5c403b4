/*
 * Decodes a reply body whose only field is a 4-byte error code, read big-endian when the flag is
 * true; any later bytes are ignored.
 */
using System.Buffers.Binary;
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;

namespace DorvaVan.Models.VXI11.RPCProgramParams.ReplyParams
{
    internal class VXI11CoreDestroyInstrChannelReply : ReplyFrameBase, IReplyMessage
    {
        /// <summary>
        /// Error code returned by the device
        /// </summary>
        public ErrorCode ErrorCode { get; private set; }

        public VXI11CoreDestroyInstrChannelReply() { }
        /// <summary>
        /// RPCReplyFrame.DecodeMessage calls this constructor through Activator; the parameterless
        /// one leaves ErrorCode at its zero value.
        /// </summary>
        public VXI11CoreDestroyInstrChannelReply(byte[] raw, bool isLittleEndian = true)
        {
            if (raw.Length < 4)
            {
                throw new ArgumentException("Raw data must be at least 4 bytes long.");
            }
            var span = raw.AsSpan();
            var offset = 0;
            // The enum value is not checked against the defined codes.
            ErrorCode = TryReadEnum<ErrorCode>(span, ref offset, isLittleEndian);
        }
        public static VXI11CoreDestroyInstrChannelReply Decode(byte[] raw, bool isLittleEndian = true)
        {
            return new VXI11CoreDestroyInstrChannelReply(raw, isLittleEndian);
        }
    }
}
