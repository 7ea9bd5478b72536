namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Creates workspaces and rehaestro files and adds them to the workspace
    /// </summary>
    public interface IWorkspaceCreatorDialog
    {
        /// <summary>
        /// Creates a default workspace
        /// </summary>
        /// <returns></returns>
        bool CreateDefaultWorkspace();

        /// <summary>
        /// Creates a wizard workspace
        /// </summary>
        /// <returns></returns>

        bool CreateWizardWorkspace();
    }
}
