/*
 * Encodes a link id as the only 4-byte argument of a link-destroying call.
 */
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;

namespace DorvaVan.Models.VXI11.RPCProgramParams.CallParams
{
    /// <summary>
    /// Destroy_Link parameters
    /// </summary>
    internal class VXI11CoreDestroyLink : CallFrameBase, IFrame
    { 
        public int LinkID { get; private set; }

        public int FrameLength => 4;

        public VXI11CoreDestroyLink() { }

        public VXI11CoreDestroyLink(int linkID)
        {
            LinkID = linkID;
        }
        /// <summary>
        /// Gets host-order bytes and reverses them when the flag is true; the parameterless
        /// constructor leaves LinkID at 0.
        /// </summary>
        public override byte[] ToBytes(bool isLittleEndian = true)
        {
            var bytes = BitConverter.GetBytes(LinkID);
            if(isLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
