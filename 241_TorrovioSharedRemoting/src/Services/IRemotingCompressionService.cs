/*
 * Extends the shared compression service with a try-style Compress that takes an optional tag, and
 * a decompression for untagged data.
 */
using System.IO.Compression;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IRemotingCompressionService : Torrovio.Shared.ICompressionService
    {
        bool Compress(string data, out string compressedValue, bool addTag = true, CompressionLevel compressionLevel = CompressionLevel.Fastest);

        string DecompressNoTag(string data);
    }
}
