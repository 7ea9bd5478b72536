/*
 * Loads a recording from a zip archive, given either a file path or a stream. It reads the
 * archive's single JSON entry and deserializes it into a Recording. Both Load overloads validate
 * their input, open the archive through the zip factory and pass it to LoadRecording. The archive
 * is disposed when Load returns, after the JSON text has already been read.
 */
using System;
using System.IO;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.Shared;

namespace Torrovio.RASL.Design.Recording.Services
{
    using Recording = Torrovio.RASL.Design.Recording.Models.Recording;

    [Service(typeof(IRecordingLoader), ServiceType.LOCAL)]
    public class RecordingLoader : IRecordingLoader
    {
        private readonly IFileService mFileService;
        private readonly ISerializerService mSerializerService;
        private readonly IReadOnlyZipFileFactory mZipFileFactory;

        public RecordingLoader(IFileService fileService, ISerializerService serializerService, IReadOnlyZipFileFactory zipFileFactory)
        {
            mFileService = fileService;
            mSerializerService = serializerService;
            mZipFileFactory = zipFileFactory;
        }

        public Recording Load(string recordingFilePath)
        {
            if (String.IsNullOrEmpty(recordingFilePath))
                throw new ArgumentNullException(nameof(recordingFilePath));

            if (!mFileService.FileExists(recordingFilePath))
                throw new FileNotFoundException("Recording file not found.", recordingFilePath);
            
            using var zipFile = mZipFileFactory.Open(recordingFilePath);
            return LoadRecording(zipFile);
        }

        public Recording Load(Stream recordingFileStream)
        {
            if (recordingFileStream == null)
                throw new ArgumentNullException(nameof(recordingFileStream));

            using var zipFile = mZipFileFactory.Open(recordingFileStream);
            return LoadRecording(zipFile);
        }

        private Recording LoadRecording(IReadOnlyZipFile zipFile)
        {
            // SingleOrDefault allows at most one entry with a .json extension, compared ignoring
            // case. Two or more make it throw InvalidOperationException. None yields null, which
            // is reported below as a missing json file.
            string jsonFileName = zipFile.GetFileNames().SingleOrDefault(f => Path.GetExtension(f).Equals(".json", StringComparison.OrdinalIgnoreCase));
            if (String.IsNullOrEmpty(jsonFileName))
                throw new ApplicationException("Recording doesn't contain json file");
            string content = zipFile.GetText(jsonFileName);
            return mSerializerService.Deserialize<Recording>(content);
        }
    }
}
