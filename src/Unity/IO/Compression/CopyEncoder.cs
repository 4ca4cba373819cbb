using System;
namespace Unity.IO.Compression
{
    /// <summary>
    /// Writes a stored (uncompressed) deflate block: a 3-bit header, byte alignment, LEN and its
    /// one's complement NLEN, then raw bytes.
    /// </summary>
    internal class CopyEncoder
    {
        private const int PaddingSize = 5;
		private const int MaxUncompressedBlockSize = 65536;

		public CopyEncoder()
        {
        }

        // 
        // This is for uncompressed block header.
        // 0 - no header 
        // 3 - 5 bytes 
        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int bytesToCopy = 0;
            if (input != null)
            {
                // Keeps 5 bytes free for the header and length fields, and also subtracts the
                // count of bits still pending.
                bytesToCopy = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer); // We need at least 5 bytes.
				// Caps the payload at 65531 bytes, inside the 16-bit LEN limit of 65535.
				if (bytesToCopy > MaxUncompressedBlockSize - PaddingSize)
				{
					bytesToCopy = MaxUncompressedBlockSize - PaddingSize;
				}
            }

            // Header bit 1 is BFINAL and the next two bits, 00, mean a stored block, written
            // lowest bit first.
            if (isFinal)
                output.WriteBits(3, 1);
            else
                output.WriteBits(3, 0);

            // Flush first in one of these cases:
            // 1. If there's any bits left in the accumulator buffer, which
            //    means there's not enough space left in the output buffer,  OR
            // 2. If remaining space is less than the 4 bytes (2 for length, 2 for NLEN). 
            //
            // NOTE: If WriteBits() returned true and neither of these two cases
            // happened, we have at least 4 bytes (2 to be written now, and 2
            // to be written in dynamic/static block later) free space in 
            // output buffer.  Therefore we're very conservative in doing the
            // flushing, as the aforementioned cases are very rare.
            output.FlushBits();

            // Write length and NLEN.
            WriteLenNLen((ushort)bytesToCopy, output);

            if (input != null && bytesToCopy > 0)
            {
                // Write (up to) 65KB bytes
                // This should be surely enough for the output buffer.
                output.WriteBytes(input.Buffer, input.StartIndex, bytesToCopy);

                // Update the input buffer.
                input.ConsumeBytes(bytesToCopy);
            }
        }

        private void WriteLenNLen(ushort len, OutputBuffer output)
        {
            output.WriteUInt16(len);
            // NLEN is the bitwise complement of LEN. For example, LEN 0x0005 gives NLEN 0xFFFA,
            // and a reader checks the two against each other.
            ushort notLen = (ushort)~len;
            output.WriteUInt16(notLen);
        }
    }
}
