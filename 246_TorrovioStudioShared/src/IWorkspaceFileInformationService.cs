using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Reads and writes the workspace file's model and its settings; the overloads without a workspace use the open one.
    /// </summary>
    public interface IWorkspaceFileInformationService
    {
        WorkspaceFileInfo GetModel();

        WorkspaceFileInfo GetModel(string workspace);

        string GetSettingsContent();

        string GetSettingsContent(string workspace);

        void Save(WorkspaceFileInfo fileInfo);

        void Save(string workspace, WorkspaceFileInfo fileInfo);
    }
}
