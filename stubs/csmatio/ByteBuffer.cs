// Stand-in for csmatio's csmatio.common.ByteBuffer: a fixed-capacity byte buffer written at a moving position;
// Array() hands back the whole backing array (capacity bytes), as java.nio's ByteBuffer.array() does.
using System;

namespace csmatio.common
{
    public class ByteBuffer
    {
        private readonly byte[] m_Buffer;
        private int m_Position;

        public ByteBuffer(int capacity)
        {
            if (capacity < 0) throw new ArgumentOutOfRangeException(nameof(capacity));
            m_Buffer = new byte[capacity];
        }

        public ByteBuffer Put(byte value)
        {
            if (m_Position >= m_Buffer.Length) throw new InvalidOperationException("ByteBuffer overflow");
            m_Buffer[m_Position++] = value;
            return this;
        }

        public ByteBuffer Put(byte[] values)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (m_Position + values.Length > m_Buffer.Length) throw new InvalidOperationException("ByteBuffer overflow");
            Buffer.BlockCopy(values, 0, m_Buffer, m_Position, values.Length);
            m_Position += values.Length;
            return this;
        }

        public byte[] Array() => m_Buffer;
    }
}
