/*
 * Contract for archiving a path into a named file and extracting one back to a path.
 */
namespace Torrovio.Shared
{
    public interface IFileCompressionService
    {
        void CreateArchive(string path, string fileName);
        void ExtractArchive(string fileName, string path);
    }
}
