using Torrovio.Studio.Models;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Recent workspace service
    /// </summary>
    public interface IRecentWorkspaceService
    {
        /// <summary>
        /// Gets model
        /// </summary>
        RecentWorkspaceModel Model { get; }

        /// <summary>
        /// Initializes service
        /// </summary>
        void Initialize();

        /// <summary>
        /// Set the most recent
        /// </summary>
        /// <param name="workspace"></param>
        void SetMostRecent(string workspace);
    }
}
