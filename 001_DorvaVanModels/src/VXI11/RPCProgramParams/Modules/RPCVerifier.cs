/*
 * Represents an RPC authentication field as a flavor and a length, always 8 bytes; no body bytes
 * are held or written, whatever Length says. ToBytes uses the flag-controlled byte order, and
 * Decode reads from a byte array.
 */
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using DorvaVan.Models.VXI11.Interfaces;

namespace DorvaVan.Models.VXI11.RPCProgramParams.Modules
{
	internal class RPCVerifier : IFrame
	{
		/// <summary>
		/// Returns a new instance on each access, with AuthNull and length 0.
		/// </summary>
		public static RPCVerifier DefaultVerifier => new RPCVerifier(FlavorType.AuthNull, 0);

		/// <summary>
		/// 认证类型：0 = AUTH_NONE（无认证），1 = AUTH_SYS（Unix 系统用户认证）
		/// </summary>
		public FlavorType Flavor { get; set; }

		/// <summary>
		/// 认证数据长度：AUTH_NONE 时为 0，AUTH_SYS 时为认证结构体长度
		/// </summary>
		public int Length { get; set; }

		public int FrameLength => 8;

		public RPCVerifier(FlavorType flavor = FlavorType.AuthNull, int length = 0)
		{
			this.Flavor = flavor;
			this.Length = length;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void ReverseBytes(Span<byte> bytes)
		{
			bytes.Reverse();
		}

		public byte[] ToBytes(bool isLittleEndian = true)
		{
			byte[] result = new byte[8];
			var span = result.AsSpan();
			BitConverter.TryWriteBytes(span.Slice(0, 4), (int)Flavor);
			if (isLittleEndian) ReverseBytes(span.Slice(0, 4));
			BitConverter.TryWriteBytes(span.Slice(4, 4), this.Length);
			if (isLittleEndian) ReverseBytes(span.Slice(4, 4));
			return result;
		}
		/// <summary>
		/// Reads only the first 8 bytes; any extra bytes are ignored.
		/// </summary>
		public static RPCVerifier Decode(byte[] data)
		{
			if (data.Length < 8)
			{
				throw new ArgumentException("Data must be at least 8 bytes long.");
			}

			var span = data.AsSpan();
#pragma warning disable CA1416
			// The byte order follows the host's BitConverter.IsLittleEndian rather than a
			// parameter, so on a little-endian host both fields are read big-endian.
			int flavor = BitConverter.IsLittleEndian
				? BinaryPrimitives.ReadInt32BigEndian(span.Slice(0, 4))
				: BinaryPrimitives.ReadInt32LittleEndian(span.Slice(0, 4));
			int length = BitConverter.IsLittleEndian
				? BinaryPrimitives.ReadInt32BigEndian(span.Slice(4, 4))
				: BinaryPrimitives.ReadInt32LittleEndian(span.Slice(4, 4));
#pragma warning restore CA1416
			return new RPCVerifier((FlavorType)flavor, length);
		}
	}
}
