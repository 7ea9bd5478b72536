/*
 * Declares pattern filtering relative to a base path: IsMatched tests one file and GetMatchedFiles
 * filters a sequence, both taking exclude and include patterns.
 */
using System.Collections.Generic;

namespace Torrovio.Core.Shared.Services
{
    public interface IFileMatcher
    {
        bool IsMatched(string path, string file, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns);

        IEnumerable<string> GetMatchedFiles(string path, IEnumerable<string> files, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns);
    }
}
