using Torrovio.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace directory service
    /// </summary>
    public interface IWorkspaceDirectoryService : IDirectoryService
    {
        /// <summary>
        /// Initializes settings
        /// </summary>
        void Initialize();
    }
}
