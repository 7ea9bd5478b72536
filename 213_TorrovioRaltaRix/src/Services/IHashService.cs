/*
 * Declares saving a hash to a directory from text or bytes, comparing hashes and files, and
 * finding a hash file's location.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IHashService
    {
        void SaveHash( string destinationDirectory, string contents);
        void SaveHash( string destinationDirectory, byte[] contents);
        bool ValidateHash(byte[] input, byte[] hashValue);
        bool ValidateFiles(byte[] input, byte[] comparison);
        string GetHashFileLocation(string fileLocation);
    }
}
