using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace AlvaRen.Common.Serialization
{
    /// <summary>
    /// Helper to serialize data in zip format
    /// </summary>
    public class ZipCompressor : System.IDisposable
    {
        #region Private members

        /// <summary>
        /// Compressor
        /// </summary>
        private ICSharpCode.SharpZipLib.Zip.Compression.Deflater compressor;

        /// <summary>
        /// Decompressor
        /// </summary>
        private ICSharpCode.SharpZipLib.Zip.Compression.Inflater decompressor;

        /// <summary>
        /// Memory stream
        /// </summary>
        private MemoryStream stream;

        /// <summary>
        /// Shared buffer as read/write are done in sequences several times on a single buffer
        /// </summary>
        private byte[] intermediateBuffer;

        #endregion // Private members

        #region Public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public ZipCompressor()
        {
            compressor = new Deflater();
            // Smallest output over speed; the one Deflater is reused for each call, after a Reset.
            compressor.SetLevel(Deflater.BEST_COMPRESSION);

            decompressor = new Inflater();

            stream = new MemoryStream();
            // Shared chunk buffer: large outputs are written to the stream in 2048-byte pieces.
            intermediateBuffer = new byte[2048];
        }

        /// <summary>
        /// Compress some input data
        /// </summary>
        /// <param name="input">Buffer containg input data</param>
        /// <returns>Byte array containing compressed data</returns>
        public byte[] Compress(byte[] input)
        {
            // Reset is needed because the previous call left the Deflater finished; without it, it
            // would produce no more output.
            compressor.Reset();

            compressor.SetInput(input);
            // Finish marks the input as complete, so the loop below drains it to the end and
            // IsFinished becomes true.
            compressor.Finish();

            // The stream is reused; SetLength(0) drops the bytes of the previous call before
            // writing.
            stream.SetLength(0);

            while (!compressor.IsFinished)
            {
                int length = compressor.Deflate(intermediateBuffer);
                stream.Write(intermediateBuffer, 0, length);
            }

            // ToArray makes a new array, so the caller's result is unaffected by later calls that
            // reuse the stream.
            return stream.ToArray();
        }

        /// <summary>
        /// Decompress some input data
        /// </summary>
        /// <param name="input">Buffer containing input data</param>
        /// <returns>Byte array containing decompressed data</returns>
        public byte[] Decompress(byte[] input)
        {
            decompressor.Reset();

            decompressor.SetInput(input);

            stream.SetLength(0);

            while (!decompressor.IsFinished)
            {
                int length = decompressor.Inflate(intermediateBuffer);
                // Cut-off input never reaches the stream end.
                if (length == 0 && !decompressor.IsFinished) throw new InvalidDataException("Truncated zip payload");
                stream.Write(intermediateBuffer, 0, length);
            }

            return stream.ToArray();
        }

        /// <summary>
        /// After Dispose the fields are null and the stream is disposed, so the object can't be
        /// used again.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            compressor = null;
            decompressor = null;
            stream.Dispose();
            intermediateBuffer = null;
        }

        #endregion // Public methods
    }
}
