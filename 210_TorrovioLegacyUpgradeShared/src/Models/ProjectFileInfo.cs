/*
 * Mutable record of a project file path, its id, and an updated flag that starts false.
 */
using System.IO;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    public class ProjectFileInfo
    {
        public string Path;
        public string ProjectId;
        public bool ProjectIdUpdated = false;
    }
}
