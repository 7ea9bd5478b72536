using Torrovio.Core.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Views;

namespace Torrovio.Studio.Workspace
{
    /// <summary>The workspace creator dialog interface.</summary>
    public interface IWorkspaceCreatorDialog
    {
        /// <summary>
        /// Companion of CreateWizardWorkspace, and like it reports its outcome as a bool.
        /// </summary>
        bool CreateDefaultWorkspace();

        /// <summary>
        /// Creates a workspace based on the wizard template.
        /// </summary>
        /// <returns><see langword="true"/> or <see langword="false"/></returns>
        bool CreateWizardWorkspace();
    }
}
