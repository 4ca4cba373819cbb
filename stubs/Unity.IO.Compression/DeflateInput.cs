// Stand-in for Unity.IO.Compression (vendored deflate port, rest of it in src): the input window a block encoder reads.
namespace Unity.IO.Compression
{
	internal class DeflateInput
	{
		public byte[] Buffer { get; set; }

		public int Count { get; set; }

		public int StartIndex { get; set; }

		internal void ConsumeBytes(int n)
		{
			StartIndex += n;
			Count -= n;
		}
	}
}
