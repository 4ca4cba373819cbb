/*
 * Packs a RaceSummary for transport. XmlSerializer writes it as XML, the text becomes UTF-16
 * bytes, ZipCompressor compresses them, and the result goes under key 0 of a dictionary.
 * Deserialize reads key 0 and reverses each step with the same encoding.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using AlvaRen.Common.Protocol;

namespace AlvaRen.Common.Serialization
{
	public class RaceSummarySerializer
	{
		private ZipCompressor compressor = new ZipCompressor();
		public Dictionary<byte, object> Serialize(RaceSummary summary)
		{
			using (var writer = new StringWriter())
			{
				// The XML root is named summary, the same root PersonalSummary uses, so the
				// payload type has to be known from the message rather than from the XML.
				var serializer = new XmlSerializer(typeof(RaceSummary));
				serializer.Serialize(writer, summary);
				var xml = writer.ToString();
				var uncompressed = Encoding.Unicode.GetBytes(xml);
				var compressed = compressor.Compress(uncompressed);
				return new Dictionary<byte, object> { { 0, compressed } };
			}
		}
		public RaceSummary Deserialize(Dictionary<byte, object> serialized)
		{
			// A missing key 0 throws, and an entry that is not a byte array becomes null before
			// decompression.
			var compressed = serialized[0] as byte[];
			byte[] uncompressed = compressor.Decompress(compressed);
			var xml = Encoding.Unicode.GetString(uncompressed);
			using (var reader = new StringReader(xml))
			{
                var xmlReader = XmlReader.Create(reader);
                var serializer = new XmlSerializer(typeof(RaceSummary));
				return serializer.Deserialize(xmlReader) as RaceSummary;
			}
		}
	}
}
