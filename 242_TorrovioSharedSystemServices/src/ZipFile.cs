/*
 * Builds a zip archive in memory and writes it to a file path fixed once by the factory.
 * ZipFileFactory creates a ZipFile and calls Initialize, and any add or save before that fails.
 * The first text or image entry creates the memory stream and an archive in Create mode. Save
 * disposes the archive so it is complete, copies the whole stream to the file, then reopens it in
 * Update mode on the same stream so more entries can still be added.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.IO.Compression;

namespace Torrovio.Shared.System.Services
{
    [ExcludeFromCodeCoverage]
    internal class ZipFile : IZipFile, IDisposable
    {
        #region members
        /// <summary>
        /// Holds the whole archive. It is opened with leaveOpen true, so disposing the archive in
        /// Save keeps this stream alive for the copy and the reopen.
        /// </summary>
        MemoryStream mZipStream;
        ZipArchive mZipArchive;
        string mFileName;
        #endregion
        #region public members

        public void AddTextFile(string fileName, string content)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            // Created only on the first entry. GetZipArchive throws ApplicationException if
            // Initialize never set the file name.
            if (mZipArchive == null) mZipArchive = GetZipArchive();

            var logEntry = mZipArchive.CreateEntry(fileName);

            // Disposing the writer flushes and closes the entry stream. The entry's content is
            // only complete at that point.
            using (var writer = new StreamWriter(logEntry.Open()))
                writer.Write(content);
        }

        public void AddImageFile(string fileName, Image image)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            if (mZipArchive == null) mZipArchive = GetZipArchive();

            var fullScreenshotLogEntry = mZipArchive.CreateEntry(fileName);

            using (var stream = fullScreenshotLogEntry.Open())
                image.Save(stream, image.RawFormat);
        }

        public void Save()
        {
            // Calling Save before any entry still writes a valid, empty archive.
            if (mZipArchive == null) mZipArchive = GetZipArchive();

            // Complete the archive (central directory) in the memory stream before writing it out:
            mZipArchive.Dispose();

            using (var fileStream = new FileStream(mFileName, FileMode.OpenOrCreate))
            {
                // Buffer the memory stream position for subsequent entries to insert:
                var zipStreamPosition = mZipStream.Position;
                mZipStream.Seek(0, SeekOrigin.Begin);
                mZipStream.CopyTo(fileStream); // write the entire in-memory zip file to the file system file stream

                // Restore the memory stream position:
                mZipStream.Position = zipStreamPosition;
            }

            // Reopen the archive so that subsequent entries can still be added:
            mZipArchive = new ZipArchive(mZipStream, ZipArchiveMode.Update, true);
        }

        public void Dispose()
        {
            if (mZipArchive != null)
            {
                mZipArchive.Dispose();
                mZipArchive = null;
            }

            if (mZipStream != null)
            {
                mZipStream.Dispose();
                mZipStream = null;
            }
        }
        #endregion
        #region private members
        protected internal void Initialize(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            mFileName = fileName;
        }

        ZipArchive GetZipArchive()
        {
            if (string.IsNullOrEmpty(mFileName))
                throw new ApplicationException(nameof(ZipFile) + " is not initialized.");

            // Returns the existing archive, so a second call never replaces the stream or drops
            // entries already added.
            if (mZipArchive != null) return mZipArchive;

            mZipStream = new MemoryStream();
            mZipArchive = new ZipArchive(mZipStream, ZipArchiveMode.Create, true);
            return mZipArchive;
        }
        #endregion
    }

    public class ZipFileFactory : IZipFileFactory
    {
        public IZipFile Create(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            var zipFile = new ZipFile();
            zipFile.Initialize(filePath);
            return zipFile;
        }
    }
}
