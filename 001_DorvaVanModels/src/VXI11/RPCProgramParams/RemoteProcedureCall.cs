using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using DorvaVan.Exceptions;
using DorvaVan.Models.VXI11.Interfaces;
using DorvaVan.Models.VXI11.RPCProgramParams.FrameBase;
using DorvaVan.Models.VXI11.RPCProgramParams.Modules;


namespace DorvaVan.Models.VXI11.RPCProgramParams
{
    internal abstract class RPCProgramParamsBase
    {
        protected RPCProgramParamsBase() { }
        public abstract byte[] ToBytes(bool isLittleEndian);
    }
    /// <summary>
    /// An ONC RPC call: record-marking header (last-fragment bit and length), xid, message type,
    /// RPC version 2, program, version, procedure, AUTH_NULL credential and verifier, then the
    /// procedure's arguments. Fields are written big-endian when isLittleEndian is true, as in
    /// CallFrameBase.
    /// </summary>
    internal class RemoteProcedureCall : RPCProgramParamsBase
    {
        private const int RPCVersion = 2;
        private const uint LastFragment = 0x80000000;

        public int Xid { get; set; }
        public MessageType RPCType { get; set; }
        public ProgramNumber Program { get; set; }
        public int ProgramVersion { get; set; } = 1;
        public ProcedureNumber Procedure { get; set; }
        public IFrame? Parameters { get; set; }

        public RemoteProcedureCall(int xid, MessageType type)
        {
            Xid = xid;
            RPCType = type;
        }

        public RemoteProcedureCall(int xid, ProgramNumber program, ProcedureNumber procedure, IFrame parameters, int programVersion = 1) : this(xid, MessageType.Call)
        {
            Program = program;
            Procedure = procedure;
            Parameters = parameters;
            ProgramVersion = programVersion;
        }

        public override byte[] ToBytes(bool isLittleEndian = true)
        {
            var credential = RPCVerifier.DefaultVerifier;
            var verifier = RPCVerifier.DefaultVerifier;
            int length = 6 * sizeof(int) + credential.FrameLength + verifier.FrameLength + (Parameters?.FrameLength ?? 0);
            var bytes = new byte[sizeof(int) + length];
            var span = bytes.AsSpan();
            var offset = 0;
            Write(span, ref offset, (int)(LastFragment | (uint)length), isLittleEndian);
            Write(span, ref offset, Xid, isLittleEndian);
            Write(span, ref offset, (int)RPCType, isLittleEndian);
            Write(span, ref offset, RPCVersion, isLittleEndian);
            Write(span, ref offset, (int)Program, isLittleEndian);
            Write(span, ref offset, ProgramVersion, isLittleEndian);
            Write(span, ref offset, (int)Procedure, isLittleEndian);
            foreach (var frame in new IFrame?[] { credential, verifier, Parameters })
            {
                if (frame == null) continue;
                frame.ToBytes(isLittleEndian).CopyTo(span.Slice(offset, frame.FrameLength));
                offset += frame.FrameLength;
            }
            return bytes;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void Write(Span<byte> span, ref int offset, int value, bool isLittleEndian)
        {
            if (isLittleEndian) BinaryPrimitives.WriteInt32BigEndian(span.Slice(offset, sizeof(int)), value);
            else BinaryPrimitives.WriteInt32LittleEndian(span.Slice(offset, sizeof(int)), value);
            offset += sizeof(int);
        }
    }
    /// <summary>
    /// The fixed reply header (xid, type, reply state, verifier, accept state) followed by the raw
    /// result bytes, which DecodeMessage decodes later.
    /// </summary>
    internal class RPCReplyFrame : RemoteProcedureCall
    {
        /// <summary>
        /// Header size without the fragment header: 4 xid + 4 type + 4 reply state + 8 verifier + 4
        /// accept state = 24.
        /// </summary>
        public int FrameLength => 24; // Fixed size for RPC Reply
                                      /// <summary>
                                      /// rpc消息类型
                                      /// </summary>
        public ReplyState ReplyStat { get; private set; }

        /// <summary>
        /// 验证器
        /// </summary>
        public RPCVerifier Verifier { get; private set; }

        /// <summary>
        /// 接受状态
        /// </summary>
        public AcceptState AcceptStat { get; private set; }

        /// <summary>
        /// 消息内容 - Raw bytes stored for later decoding
        /// </summary>
        internal byte[] MessageBytes { get; private set; }

        /// <summary>
        /// Object initializers in Decode overwrite these base values with the decoded ones.
        /// </summary>
        public RPCReplyFrame() : base(1, MessageType.Call)
        {
        }

        /// <summary>
        /// The reply state is checked before the accept state, because a denied reply carries no
        /// meaningful accept state.
        /// </summary>
        public void ThrowIfError()
        {
            // 首先检查ReplyStat是否接受连接
            if (ReplyStat != ReplyState.MessageAccepted)
            {
                throw new CorresponderException(ExceptionType.CommunicationError, "Message Denied.服务器拒绝");
            }

            if (AcceptStat != AcceptState.Success)
            {
                throw new CorresponderException(ExceptionType.CommunicationError, $"Accept Failed.[{AcceptStat}]{AcceptStat}");
            }
        }

        /// <summary>
        /// Decode RPC Reply Frame from raw byte array - 不自动解析消息内容
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="isLittleEndian"></param>
        /// <param name="hasFragmentHeader"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static RPCReplyFrame Decode(byte[] raw, bool isLittleEndian = true, bool hasFragmentHeader = true)
        {
            return Decode(raw.AsSpan(), isLittleEndian, hasFragmentHeader);
        }

        /// <summary>
        /// Decode RPC Reply Frame from raw byte span - 不自动解析消息内容
        /// </summary>
        /// <param name="raw"></param>
        /// <param name="isLittleEndian"></param>
        /// <param name="hasFragmentHeader"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static RPCReplyFrame Decode(ReadOnlySpan<byte> raw, bool isLittleEndian = true, bool hasFragmentHeader = true)
        {
            // 确定最小长度：RPC头部 24字节
            int minLength = hasFragmentHeader ? 28 : 24;

            // A fragment header adds 4 bytes, so the minimum length is 28 with it and 24 without.
            if (raw.Length < minLength)
            {
                throw new ArgumentException($"Invalid raw data for RPCReplyFrame. Expected at least {minLength} bytes, got {raw.Length}.");
            }

            // Skips the 4-byte record-marking header when present, so offsets below start at the
            // xid.
            var rpcData = raw.Slice(hasFragmentHeader ? 4 : 0);
            if (rpcData.Length < 24)
            {
                throw new ArgumentException("Insufficient data after fragment header.");
            }

            // 根据端序解码字段
            int xid, rpcType, replyStat, acceptStat;
            int offset = 0;

            RPCVerifier verifier;

            // When isLittleEndian is true, fields are read big-endian, matching how the ToBytes
            // methods reverse host-order bytes.
            if (isLittleEndian)
            {
                xid = BinaryPrimitives.ReadInt32BigEndian(rpcData.Slice(offset, 4));
                offset += 4;

                rpcType = BinaryPrimitives.ReadInt32BigEndian(rpcData.Slice(offset, 4));
                offset += 4;

                replyStat = BinaryPrimitives.ReadInt32BigEndian(rpcData.Slice(offset, 4));
                offset += 4;

                // The verifier is read as exactly 8 bytes (flavor and length). Verifier bodies
                // longer than that are not skipped.
                verifier = DecodeVerifier(rpcData.Slice(offset, 8), isLittleEndian);
                offset += 8;

                acceptStat = BinaryPrimitives.ReadInt32BigEndian(rpcData.Slice(offset, 4));
                offset += 4;
            }
            else
            {
                xid = BinaryPrimitives.ReadInt32LittleEndian(rpcData.Slice(offset, 4));
                offset += 4;

                rpcType = BinaryPrimitives.ReadInt32LittleEndian(rpcData.Slice(offset, 4));
                offset += 4;

                replyStat = BinaryPrimitives.ReadInt32LittleEndian(rpcData.Slice(offset, 4));
                offset += 4;

                verifier = DecodeVerifier(rpcData.Slice(offset, 8), isLittleEndian);
                offset += 8;

                acceptStat = BinaryPrimitives.ReadInt32LittleEndian(rpcData.Slice(offset, 4));
                offset += 4;
            }

            // 存储剩余的原始字节数据供后续按需解析
            byte[] messageBytes = rpcData.Length > offset ? rpcData.Slice(offset).ToArray() : Array.Empty<byte>();

            return new RPCReplyFrame
            {
                Xid = xid,
                RPCType = (MessageType)rpcType,
                ReplyStat = (ReplyState)replyStat,
                Verifier = verifier,
                AcceptStat = (AcceptState)acceptStat,
                MessageBytes = messageBytes, // Store raw bytes for later decoding
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static RPCVerifier DecodeVerifier(ReadOnlySpan<byte> data, bool isLittleEndian)
        {
            if (data.Length < 8)
            {
                throw new ArgumentException("Verifier data must be at least 8 bytes long.");
            }

            int flavor;
            int length;

            if (isLittleEndian)
            {
                flavor = BinaryPrimitives.ReadInt32BigEndian(data.Slice(0, 4));
                length = BinaryPrimitives.ReadInt32BigEndian(data.Slice(4, 4));
            }
            else
            {
                flavor = BinaryPrimitives.ReadInt32LittleEndian(data.Slice(0, 4));
                length = BinaryPrimitives.ReadInt32LittleEndian(data.Slice(4, 4));
            }

            return new RPCVerifier((FlavorType)flavor, length);
        }

        /// <summary>
        /// Decode the message body to a specific type T that implements IReplyMessage `按需解析消息体`
        /// </summary>
        /// <typeparam name="T">Type of the message body to decode</typeparam>
        /// <param name="isLittleEndian"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public T DecodeMessage<T>(bool isLittleEndian = true) where T : IReplyMessage
        {
            // A reply whose header fills the whole input has an empty MessageBytes, so this throws
            // rather than building an empty result.
            if (MessageBytes == null || MessageBytes.Length == 0)
            {
                throw new InvalidOperationException("No message bytes to decode.");
            }

            // T must have a public constructor taking (byte[], bool), or the reflection call fails
            // and is wrapped below.
            try
            {
                // 使用反射调用泛型类型T的构造函数
                return (T)Activator.CreateInstance(typeof(T), MessageBytes, isLittleEndian)!;
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Failed to decode message of type {typeof(T).Name}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// 批量解析多个 RPC 回复帧
        /// </summary>
        /// <param name="data">包含多个 RPC 回复帧的原始数据</param>
        /// <param name="isLittleEndian">是否为小端序</param>
        /// <param name="hasFragmentHeaders">每个回复帧是否包含分片头</param>
        /// <returns>解析出的 RPC 回复帧数组</returns>
        public static RPCReplyFrame[] DecodeBatch(ReadOnlySpan<byte> data, bool isLittleEndian = true, bool hasFragmentHeaders = true)
        {
            // Splits a buffer holding several back-to-back replies. Only complete frames are
            // returned, and a trailing partial frame is dropped. Without fragment headers a reply
            // carries no length, so the rest of the data is one frame.
            var frames = new List<RPCReplyFrame>();
            int position = 0;

            while (position < data.Length)
            {
                // 读取当前帧的长度
                int frameLength = hasFragmentHeaders ? 24 : Math.Max(24, data.Length - position);

                // 如果有分片头，需要特殊处理
                if (hasFragmentHeaders && position + 4 <= data.Length)
                {
                    uint fragmentHeader = isLittleEndian
                        ? BinaryPrimitives.ReadUInt32BigEndian(data.Slice(position, 4))
                        : BinaryPrimitives.ReadUInt32LittleEndian(data.Slice(position, 4));

                    // Clears the last-fragment bit. For example, 0x8000001C gives 28 bytes of
                    // payload, so the frame takes 32 bytes including the header.
                    int fragmentLength = (int)(fragmentHeader & 0x7FFFFFFF);

                    frameLength = fragmentLength + 4; // 包括分片头
                }

                // 确保有足够的数据
                if (position + frameLength > data.Length)
                {
                    // Stopping here leaves the incomplete bytes for the caller to read again once
                    // more data arrives.
                    break; // 数据不足，停止解析
                }

                // 解析当前帧
                var frame = Decode(data.Slice(position, frameLength), isLittleEndian, hasFragmentHeaders);
                frames.Add(frame);

                // 移动到下一帧
                position += frameLength;
            }

            return frames.ToArray();
        }
    }
}
