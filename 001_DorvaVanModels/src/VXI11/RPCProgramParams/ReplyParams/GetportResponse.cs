/*
 * Reads a port number from the first 4 bytes of a reply body and ignores any further bytes. The
 * (byte[], bool) constructor is the one RPCReplyFrame.DecodeMessage invokes.
 */
using System.Buffers.Binary;
using DorvaVan.Models.VXI11.Interfaces;

namespace DorvaVan.Models.VXI11.RPCProgramParams.ReplyParams
{
    internal class GetportResponse : IReplyMessage
    {
        public int Port { get; private set; }

        public GetportResponse() { }

        public GetportResponse(byte[] raw, bool isLittleEndian = true)
        {
            if (raw.Length < 4)
            {
                throw new ArgumentException("Raw data must be at least 4 bytes long.");
            }

            Port = isLittleEndian
                ? BinaryPrimitives.ReadInt32BigEndian(raw)
                : BinaryPrimitives.ReadInt32LittleEndian(raw);
        }

        /// <summary>
        /// Repeats the constructor's length check and then delegates to it; the parameterless
        /// constructor leaves Port at 0.
        /// </summary>
        public static GetportResponse Decode(byte[] raw, bool isLittleEndian = true)
        {
            if (raw.Length < 4)
            {
                throw new ArgumentException("Raw data must be at least 4 bytes long.");
            }

            return new GetportResponse(raw, isLittleEndian);
        }
    }
}
