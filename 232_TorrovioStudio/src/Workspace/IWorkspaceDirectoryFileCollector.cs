using Torrovio.Core.Shared.Services;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Workspace directory file collector
    /// </summary>
    public interface IWorkspaceDirectoryFileCollector : IDirectoryFileCollector
    {
        /// <summary>
        /// Initializes
        /// </summary>
        void Initialize();
    }
}
