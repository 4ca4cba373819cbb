/*
 * Adds a generic array reader to the MessagePack Unpacker. Any Unpacker Read method with a single
 * out parameter can serve as the per-element reader.
 */
using System.Collections.Generic;
using MsgPack;

namespace AlvaRen.Common.Serialization
{
    public static class MsgPackSerializerExtensions
    {
		public delegate bool UnpackSingleFunc<T>(out T arg);

		public static T[] UnpackArray<T>(this Unpacker unpacker, out long arrayLength, UnpackSingleFunc<T> unpackSingleFunc, T[] targetArray=null)
		{
			if (!unpacker.ReadArrayLength(out arrayLength)) throw MsgPack.Serialization.SerializationExceptions.NewUnexpectedEndOfStream();
			// A target of the right length is overwritten in place; otherwise a new array is
			// built. A cached length-4 array is reused for 4 items but replaced for 5, and every
			// short read throws.
			if (targetArray == null || targetArray.Length != arrayLength)
			{
				var items = new List<T>();
				for (long i = 0; i < arrayLength; i++)
				{
					T item;
					if (!unpackSingleFunc(out item)) throw MsgPack.Serialization.SerializationExceptions.NewUnexpectedEndOfStream();
					items.Add(item);
				}
				return items.ToArray();
			}
			for (int i = 0; i < arrayLength; i++)
			{
				T item;
				if (!unpackSingleFunc(out item)) throw MsgPack.Serialization.SerializationExceptions.NewUnexpectedEndOfStream();
				targetArray[i] = item;
			}
			return targetArray;
		}
	}
}
