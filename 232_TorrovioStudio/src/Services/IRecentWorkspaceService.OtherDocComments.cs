using Torrovio.Studio.Models;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Represents the recent workspace service
    /// </summary>
    public interface IRecentWorkspaceService
    {
        /// <summary>Gets the model.</summary>
        /// <value>The model.</value>
        RecentWorkspaceModel Model { get; }

        /// <summary>Initializes the recent projects model.</summary>
        void Initialize();

        /// <summary>Sets the most recent.</summary>
        /// <param name="workspace">The workspace.</param>
        void SetMostRecent(string workspace);
    }
}
