using System;
using System.IO;
using System.IO.Compression;
using Torrovio.RaltaRix;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// Zip archives of folders: a folder's files (and sub-folders) packed into an archive that is made anew, and an
    /// archive unpacked into a folder (made where missing).
    /// </summary>
    [Service(typeof(IFileCompressionService), ServiceType.Singleton, SupportedContainers.All)]
    public class FileCompressionService : IFileCompressionService
    {
        public void CreateArchive(string path, string fileName)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            global::System.IO.Compression.ZipFile.CreateFromDirectory(path, fileName, CompressionLevel.Optimal, false);
        }

        public void ExtractArchive(string fileName, string path)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            Directory.CreateDirectory(path);
            global::System.IO.Compression.ZipFile.ExtractToDirectory(fileName, path);
        }
    }
}
