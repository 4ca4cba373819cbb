// Stand-in for Unity.IO.Compression (vendored deflate port, rest of it in src): the output a block encoder
// writes to. Bits go in least significant bit first, as deflate lays them out.
using System;

namespace Unity.IO.Compression
{
	internal class OutputBuffer
	{
		private byte[] m_buffer;
		private int m_position;
		private uint m_bitBuf;
		private int m_bitCount;

		internal int FreeBytes
		{
			get { return m_buffer.Length - m_position; }
		}

		// Bytes the pending bits take once flushed.
		internal int BitsInBuffer
		{
			get { return (m_bitCount + 7) / 8; }
		}

		internal void WriteBits(int n, uint bits)
		{
			m_bitBuf |= (bits & ((1u << n) - 1)) << m_bitCount;
			m_bitCount += n;
			while (m_bitCount >= 8)
			{
				m_buffer[m_position++] = (byte)m_bitBuf;
				m_bitBuf >>= 8;
				m_bitCount -= 8;
			}
		}

		internal void FlushBits()
		{
			if (m_bitCount > 0)
				m_buffer[m_position++] = (byte)m_bitBuf;
			m_bitBuf = 0;
			m_bitCount = 0;
		}

		internal void WriteUInt16(ushort value)
		{
			WriteBits(8, (uint)(value & 0xFF));
			WriteBits(8, (uint)(value >> 8));
		}

		internal void WriteBytes(byte[] bytes, int offset, int count)
		{
			if (m_bitCount == 0)
			{
				Array.Copy(bytes, offset, m_buffer, m_position, count);
				m_position += count;
				return;
			}
			for (int i = 0; i < count; i++)
				WriteBits(8, bytes[offset + i]);
		}
	}
}
