// Stand-in for MsgPack.Cli (not served here): Packer, writing real msgpack through the MessagePack package.
using System;
using System.Buffers;
using System.IO;
using MessagePack;

namespace MsgPack
{
	public class Packer : IDisposable
	{
		private readonly Stream m_stream;
		private readonly ArrayBufferWriter<byte> m_buffer = new ArrayBufferWriter<byte>();

		protected Packer(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");
			m_stream = stream;
		}

		public static Packer Create(Stream stream)
		{
			return new Packer(stream);
		}

		public Packer PackMapHeader(int count)
		{
			var writer = new MessagePackWriter(m_buffer);
			writer.WriteMapHeader(count);
			_Flush(ref writer);
			return this;
		}

		public Packer PackArrayHeader(int count)
		{
			var writer = new MessagePackWriter(m_buffer);
			writer.WriteArrayHeader(count);
			_Flush(ref writer);
			return this;
		}

		public Packer Pack(byte value)
		{
			_Write(value);
			return this;
		}

		/// <summary>
		/// In this stub Pack&lt;T&gt; handles only null, primitive numbers, bool, string, byte[],
		/// arrays and IPackable, and throws NotSupportedException for any other type, unlike
		/// MsgPack.Cli, which packs other types through a serializer from its serialization
		/// context.
		/// </summary>
		public Packer Pack<T>(T value)
		{
			_Write(value);
			return this;
		}

		public Packer PackArray<T>(T[] items)
		{
			_WriteArray(items);
			return this;
		}

		public void Dispose()
		{
			m_stream.Flush();
		}

		// Integers take their smallest msgpack form, whatever their CLR width.
		private void _Write(object value)
		{
			var packable = value as IPackable;
			if (packable != null)
			{
				packable.PackToMessage(this, null);
				return;
			}
			// Only a byte[] itself goes as bin; the CLR also lets an sbyte[] pass "is byte[]".
			var array = value as Array;
			if (array != null && value.GetType() != typeof(byte[]))
			{
				_WriteArray(array);
				return;
			}
			var writer = new MessagePackWriter(m_buffer);
			switch (value)
			{
				case null: writer.WriteNil(); break;
				case byte v: writer.Write(v); break;
				case sbyte v: writer.Write(v); break;
				case short v: writer.Write(v); break;
				case ushort v: writer.Write(v); break;
				case int v: writer.Write(v); break;
				case uint v: writer.Write(v); break;
				case long v: writer.Write(v); break;
				case ulong v: writer.Write(v); break;
				case bool v: writer.Write(v); break;
				case float v: writer.Write(v); break;
				case double v: writer.Write(v); break;
				case string v: writer.Write(v); break;
				case byte[] v: writer.Write(v); break;
				default: throw new NotSupportedException("Cannot pack a " + value.GetType());
			}
			_Flush(ref writer);
		}

		private void _WriteArray(Array array)
		{
			if (array == null)
			{
				_Write(null);
				return;
			}
			PackArrayHeader(array.Length);
			foreach (var item in array)
			{
				_Write(item);
			}
		}

		private void _Flush(ref MessagePackWriter writer)
		{
			writer.Flush();
			m_stream.Write(m_buffer.WrittenSpan);
			m_buffer.Clear();
		}
	}
}
