/*
 * Keeps one process-wide map from script file name to id, because the service is registered as a
 * singleton. GetScriptFiles hands out the live dictionary itself, so callers see later updates and
 * can change its contents.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IScriptFileInformationService), ServiceType.Singleton)]
    public class ScriptFileInformationService : IScriptFileInformationService
    {
        //Script file name, id pair
        private readonly Dictionary<string, string> mScriptFileInfo = new Dictionary<string, string>();

        public Dictionary<string, string> GetScriptFiles()
        {
            return mScriptFileInfo;
        }

        public bool UpdateScriptFileInfo(string scriptFileName, string id)
        {
            if (string.IsNullOrWhiteSpace(scriptFileName))
            {
                throw new ArgumentNullException(nameof(scriptFileName));
            }

            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The indexer overwrites any id already stored under the same name, using the
            // dictionary's default case-sensitive key comparison.
            mScriptFileInfo[scriptFileName] = id;

            // Once both arguments pass the checks, the result is always true.
            return true;
        }
    }
}
