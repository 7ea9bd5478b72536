using System;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// The environment the studio runs the project against, and the dialog that picks it.
    /// </summary>
    public interface IEnvironmentSelectionService
    {
        event EventHandler ActiveEnvironmentChanged;

        string GetActiveEnvironmentName();

        void ResetActiveEnvironment();

        /// <summary>
        /// Shows the selection dialog at the given screen point; returns the environment chosen.
        /// </summary>
        string ShowEnvironmentSelectionDialog(int x, int y);
    }
}
