/*
 * Declares a contract that lists files under a path, filtered by sequences of exclude and include
 * patterns.
 */
using System.Collections.Generic;

namespace Torrovio.Core.Shared.Services
{
    public interface IDirectoryFileCollector
    {
        IEnumerable<string> GetFiles(string path, IEnumerable<string> excludePatterns, IEnumerable<string> includePatterns);
    }
}
