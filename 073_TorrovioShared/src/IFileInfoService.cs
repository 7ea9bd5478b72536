/*
 * Contract that returns a file's size as a 64-bit long, given its path.
 */
namespace Torrovio.Shared
{
    public interface IFileInfoService
    {
        long GetFileSize(string filePath);
    }
}
