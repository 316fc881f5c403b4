/*
 * Frame that serializes itself; FrameLength sizes the buffer ToBytes fills.
 */
namespace DorvaVan.Models.VXI11.Interfaces
{
    internal interface IFrame
    {
        byte[] ToBytes(bool isLittleEndian = true);
        int FrameLength { get; }
    }
}
