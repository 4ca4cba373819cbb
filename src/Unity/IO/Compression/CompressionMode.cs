/*
 * Direction of compression; Decompress is zero and therefore the default.
 */
namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1
    }
}
