/*
 * Begins, ends and exposes the current recording import session, which may be absent.
 */
namespace Torrovio.RASL.Design.Recording.Services;

using Torrovio.RASL.Design.Recording.Models;

public interface IRecordingImportSessionManager
{
    IRecordingImportSession BeginImportSession(RecordingImportModel recording);

    void EndImportSession();

    IRecordingImportSession? GetCurrentSession();
}
