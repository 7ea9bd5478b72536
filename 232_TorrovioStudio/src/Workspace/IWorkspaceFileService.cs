using Torrovio.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace file service
    /// </summary>
    public interface IWorkspaceFileService : IFileService
    {
        /// <summary>
        /// Initializes settings
        /// </summary>
        void Initialize();
    }
}
