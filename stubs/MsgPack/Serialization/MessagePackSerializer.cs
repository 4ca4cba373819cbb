// Stand-in for MsgPack.Cli (not served here): the serializer base that hand-written serializers derive from.
using System.IO;
using System.Runtime.Serialization;

namespace MsgPack.Serialization
{
	/// <summary>
	/// This stub's SerializationContext has no members, unlike MsgPack.Cli's, which holds the
	/// serializer settings and gives out serializers.
	/// </summary>
	public class SerializationContext
	{
	}

	public abstract class MessagePackSerializer<T>
	{
		protected MessagePackSerializer(SerializationContext ownerContext)
		{
			OwnerContext = ownerContext;
		}

		public SerializationContext OwnerContext { get; private set; }

		protected abstract void PackToCore(Packer packer, T objectTree);

		protected abstract T UnpackFromCore(Unpacker unpacker);

		public T UnpackSingleObject(byte[] buffer)
		{
			using (var unpacker = new Unpacker(buffer))
			{
				return _UnpackFrom(unpacker);
			}
		}

		public T Unpack(Stream stream)
		{
			using (var unpacker = Unpacker.Create(stream))
			{
				return _UnpackFrom(unpacker);
			}
		}

		private T _UnpackFrom(Unpacker unpacker)
		{
			if (!unpacker.ReadItem()) throw SerializationExceptions.NewUnexpectedEndOfStream();
			return UnpackFromCore(unpacker);
		}
	}

	public static class SerializationExceptions
	{
		public static SerializationException NewIsNotMapHeader()
		{
			return new SerializationException("Unpacker is not in the map header.");
		}

		public static SerializationException NewUnexpectedEndOfStream()
		{
			return new SerializationException("Stream unexpectedly ends.");
		}
	}

	public static class UnpackHelpers
	{
		public static int GetItemsCount(Unpacker unpacker)
		{
			if (!unpacker.IsMapHeader && !unpacker.IsArrayHeader)
				throw new SerializationException("Unpacker is not in the array header or map header.");
			return checked((int)unpacker.ItemsCount);
		}
	}
}
