/*
 * Contract for opening a read-only archive from a file path or from an already open stream.
 */
using System.IO;

namespace Torrovio.Shared
{
    public interface IReadOnlyZipFileFactory
    {
        IReadOnlyZipFile Open(string filePath);
        IReadOnlyZipFile Open(Stream fileStream);
    }
}
