/*
 * Contract for creating a writable archive at a given file path.
 */
namespace Torrovio.Shared
{
    public interface IZipFileFactory
    {
        IZipFile Create(string filePath);
    }
}
