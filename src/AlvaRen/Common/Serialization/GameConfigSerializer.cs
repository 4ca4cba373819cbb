/*
 * Converts a GameConfig to and from a message dictionary. XmlSerializer writes the object as XML,
 * which is encoded as UTF-16 bytes, compressed with ZipCompressor and stored under key 0.
 * Deserializing runs the same steps in reverse, so both ends must use Encoding.Unicode and the
 * same compression.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using AlvaRen.Common.Config;

namespace AlvaRen.Common.Serialization
{
	public class GameConfigSerializer
	{
		/// <summary>
		/// One compressor per instance, shared by every call on this serializer.
		/// </summary>
		private ZipCompressor compressor = new ZipCompressor();
		public Dictionary<byte, object> Serialize(GameConfig config)
		{
			using (var writer = new StringWriter())
			{
				var serializer = new XmlSerializer(typeof(GameConfig));
				serializer.Serialize(writer, config);
				var xml = writer.ToString();
				var uncompressed = Encoding.Unicode.GetBytes(xml);
				var compressed = compressor.Compress(uncompressed);
				return new Dictionary<byte, object> { { 0, compressed } };
			}
		}

		public GameConfig Deserialize(byte[] serialized)
		{
			var compressed = serialized;
			byte[] uncompressed = compressor.Decompress(compressed);
			var xml = Encoding.Unicode.GetString(uncompressed);
			using (var reader = new StringReader(xml))
			{
				var xmlReader = XmlReader.Create(reader);
				var serializer = new XmlSerializer(typeof(GameConfig));
				return serializer.Deserialize(xmlReader) as GameConfig;
			}
		}

		/// <summary>
		/// Expects the compressed bytes under key 0; an entry of another type becomes null before
		/// decompression.
		/// </summary>
		public GameConfig Deserialize(Dictionary<byte,object> serialized)
		{
			return Deserialize(serialized[0] as byte[]);
		}

		/// <summary>
		/// Produces plain XML for any type, without compression or the dictionary wrapper.
		/// </summary>
		public static string ToXML<T>(T config)
		{
			var xml = string.Empty;
			using (StringWriter writer = new StringWriter())
			{
				var serializer = new XmlSerializer(typeof(T));
				serializer.Serialize(writer, config);
				xml = writer.ToString();
			}
			return xml;
		}
	}
}
