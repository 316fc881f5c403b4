/*
 * Encodes link-creation arguments as three 4-byte ints (client id, lock flag as 1 or 0, lock
 * timeout), followed by the device name as a length-prefixed, padded MessageBlock.
 */
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;

namespace DorvaVan.Models.VXI11.RPCProgramParams.CallParams
{
    /// <summary>
    /// 	Create_Link parameters
    /// </summary>
    internal class VXI11CoreCreateLink : CallFrameBase, IFrame
    {
        public int ClientID { get; set; }

        public bool LockDevice { get; set; }

        public int LockTimeout { get; set; }

        public MessageBlock DeviceName { get; set; }

        /// <summary>
        /// Example: the default name inst0 has 5 bytes, so its block is 4 + 8 = 12 and the frame is
        /// 24.
        /// </summary>
        public int FrameLength => 3 * sizeof(int) + this.DeviceName.FrameLength;

        public VXI11CoreCreateLink(int clientID, bool lockDevice = false, int lockTimeout = 0, string deviceName = "inst0")
        {
            ClientID = clientID;
            LockDevice = lockDevice;
            LockTimeout = lockTimeout;
            DeviceName = new MessageBlock(deviceName);
        }

        public override byte[] ToBytes(bool isLittleEndian)
        {
            var byteArray = new byte[FrameLength];
            var span = byteArray.AsSpan();
            var offset = 0;
            TryWriteBytes(span, ref offset, this.ClientID, isLittleEndian);
            TryWriteBytes(span, ref offset, (this.LockDevice ? 1 : 0), isLittleEndian);
            TryWriteBytes(span, ref offset, this.LockTimeout, isLittleEndian);
            // Offset is 12 here; the block fills the rest of the array exactly because FrameLength
            // already counted it.
            this.DeviceName.ToBytes(isLittleEndian).CopyTo(span[offset..]);
            return byteArray;
        }
    }
}
