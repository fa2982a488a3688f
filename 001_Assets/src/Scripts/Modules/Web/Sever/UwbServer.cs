/*
 * Extends Server with TCP sending of bytes the caller has already assembled. SendBytes wraps the
 * array in a RawMessage whose ToBytes hands back that same array. Both send methods pass the
 * server's TimeoutMilliseconds and the needCrc flag on to SendStruct_Tcp.
 */
using NetMsgg.Common;

namespace NetMsgg.Sever
{
    /// <summary>
    /// UWB基站服务器: 在Server上加发送原始字节
    /// </summary>
    public class UwbServer : Server
    {
        public UwbServer(BuilderOptions options, PacketHandlerModule module) : base(options, module)
        {
        }

        internal void SendStruct_Tcp<T>(T obj, bool needCrc) where T : struct
        {
            SendStruct_Tcp(obj, TimeoutMilliseconds, needCrc);
        }

        /// <summary>
        /// 发送已组好的字节, needCrc时最后一个字节改为前面字节的累加和
        /// </summary>
        public void SendBytes(byte[] bytes, bool needCrc)
        {
            // Null or empty input sends nothing.
            if (bytes == null || bytes.Length == 0) return;
            SendStruct_Tcp(new RawMessage(bytes), TimeoutMilliseconds, needCrc);
        }

        private struct RawMessage : ISendMessage
        {
            private readonly byte[] m_Bytes;

            public RawMessage(byte[] bytes)
            {
                m_Bytes = bytes;
            }

            public byte[] ToBytes()
            {
                return m_Bytes;
            }
        }
    }
}
