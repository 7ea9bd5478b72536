/*
 * Stateful resource manager: Initialize with a file name comes first, which Initialized reports,
 * and only then are names added, control names listed and resources saved.
 */
using System.Collections.Generic;

namespace Torrovio.LegacyUpgrade.Shared.Services
{

    public interface IUpgradeBinaryResourceManagerService
    {
        bool Initialized { get; }
        void Initialize(string resourceFileName);
        bool Add(string resourceName);
        IEnumerable<string> GetControlNames();
        bool SaveResources(string resourceFileName);
    }

}
