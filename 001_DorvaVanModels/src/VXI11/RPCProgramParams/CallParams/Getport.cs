/*
 * Builds the fixed 16-byte argument for a port lookup: program, version, protocol and port, each a
 * 4-byte int written in that order through CallFrameBase.TryWriteBytes. All four properties are
 * private and are set only by their initializers, so every instance encodes CoreChannel, version
 * 1, TCP and port 0.
 */
using DorvaVan.Models.VXI11.Interfaces;
using  DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;

namespace DorvaVan.Models.VXI11.RPCProgramParams.CallParams
{
    internal class Getport : CallFrameBase, IFrame
    {
        /// <summary>
        /// Returns a new instance on each access.
        /// </summary>
        public static Getport Default => new Getport();

        ProgramNumber Program { get; set; } = ProgramNumber.CoreChannel;
        int Version { get; set; } = 1;
        ProtoType Proto { get; set; } = ProtoType.TCP;
        int Port { get; set; }

        public int FrameLength => 16;

        public override byte[] ToBytes(bool isLittleEndian = true)
        {
            var byteArray = new byte[FrameLength];
            var span = byteArray.AsSpan();
            var offset = 0;

            TryWriteBytes(span, ref offset, (int)this.Program, isLittleEndian);
            TryWriteBytes(span, ref offset, this.Version, isLittleEndian);
            TryWriteBytes(span, ref offset, (int)this.Proto, isLittleEndian);
            TryWriteBytes(span, ref offset, this.Port, isLittleEndian);

            return byteArray;
        }
    }
}
