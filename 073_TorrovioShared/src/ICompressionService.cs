/*
 * Contract for compressing and decompressing either strings or byte arrays. Only the string form
 * of Compress takes a System.IO.Compression level, and it defaults to Fastest.
 */
using System.IO.Compression;

namespace Torrovio.Shared
{
    public interface ICompressionService
    {
        string Compress(string data, CompressionLevel compressionLevel = CompressionLevel.Fastest);
        byte[] Compress(byte[] data);
        string Decompress(string data);
        byte[] Decompress(byte[] data);
    }
}
