using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Design.Services;
using System.Windows;

namespace Torrovio.Autopilot.Design.Suggestions
{
    /// <summary>
    /// Service Orchestrator responsible for managing Documentation and Help History user actions. In order to provide a user with enough
    /// time to view the UI before autoclosing.
    /// </summary>
    public interface IDocumentationHelpHistoryService
    {
        /// <summary>
        /// Opens the Documentation and Help History window.
        /// </summary>
        void ShowDocumentationHelpHistory();
        /// <summary>
        /// Close the Documentation and Help History UI.
        /// </summary>
        void CloseDocumentationHelpHistory();
    }
}
