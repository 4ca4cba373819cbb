// Stand-in for MsgPack.Cli (not served here): Unpacker, reading real msgpack through the MessagePack package.
using System;
using System.IO;
using MessagePack;

namespace MsgPack
{
	public class Unpacker : IDisposable
	{
		private delegate T ReadFunc<T>(ref MessagePackReader reader);

		private readonly byte[] m_data;
		private int m_position;
		private readonly Stream m_source;
		private readonly long m_sourceStart;

		internal long ItemsCount;

		public bool IsMapHeader { get; private set; }

		public bool IsArrayHeader { get; private set; }

		internal Unpacker(byte[] data)
		{
			m_data = data ?? new byte[0];
		}

		/// <summary>
		/// In this stub the constructor copies the rest of the stream into memory at once, while
		/// MsgPack.Cli's unpacker reads from the stream as items are asked for.
		/// </summary>
		protected Unpacker(Stream stream)
		{
			m_source = stream;
			m_sourceStart = stream.CanSeek ? stream.Position : 0;
			using (var ms = new MemoryStream())
			{
				stream.CopyTo(ms);
				m_data = ms.ToArray();
			}
		}

		public static Unpacker Create(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			return new Unpacker(stream);
		}

		// Reads the next item: a map or array header is kept as the current collection, anything else is skipped.
		internal bool ReadItem()
		{
			if (m_position >= m_data.Length)
				return false;
			var reader = _Reader();
			var type = reader.NextMessagePackType;
			try
			{
				if (type == MessagePackType.Map)
					ItemsCount = reader.ReadMapHeader();
				else if (type == MessagePackType.Array)
					ItemsCount = reader.ReadArrayHeader();
				else
					reader.Skip();
			}
			catch (EndOfStreamException)
			{
				return false;
			}
			m_position += (int)reader.Consumed;
			IsMapHeader = type == MessagePackType.Map;
			IsArrayHeader = type == MessagePackType.Array;
			return true;
		}

		public bool ReadArrayLength(out long result)
		{
			int count;
			var read = _Read((ref MessagePackReader r) => r.ReadArrayHeader(), out count);
			result = count;
			if (read)
			{
				IsArrayHeader = true;
				ItemsCount = count;
			}
			return read;
		}

		public bool ReadByte(out byte result)
		{
			return _Read((ref MessagePackReader r) => r.ReadByte(), out result);
		}

		public bool ReadSByte(out sbyte result)
		{
			return _Read((ref MessagePackReader r) => r.ReadSByte(), out result);
		}

		public bool ReadInt16(out short result)
		{
			return _Read((ref MessagePackReader r) => r.ReadInt16(), out result);
		}

		public bool ReadUInt16(out ushort result)
		{
			return _Read((ref MessagePackReader r) => r.ReadUInt16(), out result);
		}

		public bool ReadInt32(out int result)
		{
			return _Read((ref MessagePackReader r) => r.ReadInt32(), out result);
		}

		public bool ReadInt64(out long result)
		{
			return _Read((ref MessagePackReader r) => r.ReadInt64(), out result);
		}

		// Leaves a seekable source stream just after what was read.
		public void Dispose()
		{
			if (m_source != null && m_source.CanSeek)
				m_source.Position = m_sourceStart + m_position;
		}

		private MessagePackReader _Reader()
		{
			return new MessagePackReader(new ReadOnlyMemory<byte>(m_data, m_position, m_data.Length - m_position));
		}

		// Integer reads accept any integer width on the wire and throw when the value does not fit.
		private bool _Read<T>(ReadFunc<T> read, out T result)
		{
			result = default(T);
			if (m_position >= m_data.Length)
				return false;
			var reader = _Reader();
			try
			{
				result = read(ref reader);
			}
			catch (EndOfStreamException)
			{
				return false;
			}
			m_position += (int)reader.Consumed;
			IsMapHeader = false;
			IsArrayHeader = false;
			return true;
		}
	}
}
