/*
 * Lists script files as a string dictionary and updates one file's id, reporting success as a
 * bool.
 */
using System.Collections.Generic;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IScriptFileInformationService
    {
        Dictionary<string, string> GetScriptFiles();
        bool UpdateScriptFileInfo(string scriptFileName, string id);
    }
}
