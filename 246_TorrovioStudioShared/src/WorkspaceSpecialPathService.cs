using System;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// The special folders of the open workspace: each stands in the workspace's folder under the name of its
    /// <see cref="SpecialPathType"/>. The folders themselves are neither deleted nor renamed, nor are the items
    /// inside them; items are added to them only by the callers that add to system folders.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(IWorkspaceSpecialPathService))]
    public class WorkspaceSpecialPathService : IWorkspaceSpecialPathService
    {
        private readonly IWorkspaceService mWorkspaceService;

        public WorkspaceSpecialPathService(IWorkspaceService workspaceService)
        {
            mWorkspaceService = workspaceService;
        }

        /// <summary>
        /// The folder of the special path in the open workspace; null while no workspace is open.
        /// </summary>
        public string GetSpecialPath(SpecialPathType specialPathType)
        {
            var workspaceFile = mWorkspaceService.WorkspaceFile;
            if (string.IsNullOrEmpty(workspaceFile))
            {
                return null;
            }

            return Path.Combine(Path.GetDirectoryName(workspaceFile), specialPathType.ToString());
        }

        public bool IsSpecialPath(string path)
        {
            return SpecialPaths().Any(specialPath => string.Equals(Trim(path), specialPath, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsUnderSpecialPath(string path)
        {
            var trimmed = Trim(path);
            return SpecialPaths().Any(specialPath => string.Equals(trimmed, specialPath, StringComparison.OrdinalIgnoreCase)
                || trimmed.StartsWith(specialPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase));
        }

        public bool SupportsAdd(string path)
        {
            return IsUnderSpecialPath(path);
        }

        public bool SupportsDelete(string path)
        {
            return !IsSpecialPath(path);
        }

        public bool SupportsChildrenRename(string path)
        {
            return IsSpecialPath(path) || !IsUnderSpecialPath(path);
        }

        private string[] SpecialPaths()
        {
            return Enum.GetValues(typeof(SpecialPathType)).Cast<SpecialPathType>()
                .Select(GetSpecialPath).Where(specialPath => specialPath != null).ToArray();
        }

        private static string Trim(string path)
        {
            return (path ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
