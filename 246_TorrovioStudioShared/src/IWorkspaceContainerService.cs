using Torrovio.Core.Shared;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Finds the container files of the workspace and the files they hold.
    /// </summary>
    public interface IWorkspaceContainerService
    {
        FileInformation GetContainerFile(string id);

        FileInformation GetContainerFileByPath(string path);

        string GetParentContainerPath(string path);

        void NotifyContainerItemAdded(string parentPath, string path);
    }
}
