/*
 * Contract that produces a checksum string for a file path or for text content.
 */
namespace Torrovio.Shared
{
    public interface IChecksumService
    {
        string GenerateFileChecksum(string path);
        string GenerateChecksum(string content);
    }
}
