using Torrovio.Core.Shared.Services;
using Torrovio.Studio.UI.Windows;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// The rename window of <see cref="WorkspaceService.RenameWorkspace()"/>: built once RenameWorkspaceWindow is.
    /// </summary>
    public partial class WorkspaceService
    {
        partial void ShowRenameWorkspaceDialog(ref string newName)
        {
            newName = mDIProvider.GetInstance<IDialogService>().ShowDialog<RenameWorkspaceWindow, string>(new object[] { WorkspaceFile });
        }
    }
}
