using System.Collections.Generic;
using Torrovio.Studio.Exports;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Upgrades a project (and its files) made by an earlier version.
    /// </summary>
    public interface IProjectUpgradeService
    {
        bool ProjectUpgradeRequired(string path);

        /// <summary>
        /// Asks the user to confirm the upgrade; gives the path of the project to open afterwards.
        /// </summary>
        bool ProjectUpgradeConfirmed(string path, out string newPath);

        bool UpgradeProject(string path);

        bool UpgradeProject(string path, out IEnumerable<ProjectUpgradeError> errors);

        bool FileUpgradeRequired(string path, string filePath);

        bool UpgradeFile(string path, string filePath);
    }
}
