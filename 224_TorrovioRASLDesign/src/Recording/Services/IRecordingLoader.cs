/*
 * Loads a recording from either a file path or a stream.
 */
namespace Torrovio.RASL.Design.Recording.Services;

using System.IO;
using Torrovio.RASL.Design.Recording.Models;

public interface IRecordingLoader
{
    Recording Load(string recordingFilePath);

    Recording Load(Stream recordingFileStream);
}
