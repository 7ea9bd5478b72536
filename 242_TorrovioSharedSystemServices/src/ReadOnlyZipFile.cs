using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Torrovio.RaltaRix;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// Opens a zip archive (a file or a stream) to read: the names of its files, a file's text or image. A name the
    /// archive does not hold is refused.
    /// </summary>
    [Service(typeof(IReadOnlyZipFileFactory), ServiceType.Singleton, SupportedContainers.All)]
    public class ReadOnlyZipFileFactory : IReadOnlyZipFileFactory
    {
        public IReadOnlyZipFile Open(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            return new ReadOnlyZipFile(new ZipArchive(File.OpenRead(filePath), ZipArchiveMode.Read, false));
        }

        public IReadOnlyZipFile Open(Stream fileStream)
        {
            return new ReadOnlyZipFile(new ZipArchive(fileStream ?? throw new ArgumentNullException(nameof(fileStream)), ZipArchiveMode.Read, true));
        }

        private class ReadOnlyZipFile : IReadOnlyZipFile
        {
            private readonly ZipArchive mArchive;

            public ReadOnlyZipFile(ZipArchive archive)
            {
                mArchive = archive;
            }

            public IEnumerable<string> GetFileNames()
            {
                return mArchive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).Select(e => e.FullName).ToList();
            }

            public Image GetImage(string fileName)
            {
                using (var stream = GetEntry(fileName).Open())
                {
                    var memory = new MemoryStream();
                    stream.CopyTo(memory);
                    memory.Position = 0;
                    return Image.FromStream(memory);
                }
            }

            public string GetText(string fileName)
            {
                using (var reader = new StreamReader(GetEntry(fileName).Open()))
                {
                    return reader.ReadToEnd();
                }
            }

            public void Dispose()
            {
                mArchive.Dispose();
            }

            private ZipArchiveEntry GetEntry(string fileName)
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    throw new ArgumentNullException(nameof(fileName));
                }

                return mArchive.GetEntry(fileName) ?? throw new FileNotFoundException($"'{fileName}' is not in the archive.", fileName);
            }
        }
    }
}
