/*
 * One import session: it is initialized with a recording, then resolves elements by app name and
 * element name.
 */
namespace Torrovio.RASL.Design.Recording.Services;

using Torrovio.RASL.Design.Recording.Models;

public interface IRecordingImportSession
{
    void Initialize(RecordingImportModel recording);

    UIElement? GetElement(string appName, string elementName, out bool causesTransition);
}
