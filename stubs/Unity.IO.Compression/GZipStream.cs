// Stand-in for Unity.IO.Compression (vendored deflate port, rest of it in src): GZipStream, handing the work
// on to System.IO.Compression.
using System;
using System.IO;

namespace Unity.IO.Compression
{
	public class GZipStream : Stream
	{
		private readonly System.IO.Compression.GZipStream m_stream;

		public GZipStream(Stream stream, CompressionMode mode)
		{
			m_stream = new System.IO.Compression.GZipStream(stream,
				mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress);
		}

		public override bool CanRead { get { return m_stream.CanRead; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return m_stream.CanWrite; } }

		public override long Length { get { throw new NotSupportedException(); } }

		public override long Position
		{
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override void Flush()
		{
			m_stream.Flush();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return m_stream.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			m_stream.Write(buffer, offset, count);
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_stream.Dispose();
			base.Dispose(disposing);
		}
	}
}
