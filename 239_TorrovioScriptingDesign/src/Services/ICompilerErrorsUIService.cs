using System.Collections.Generic;
using Torrovio.Scripting.Services;

namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// Service for showing/hiding Compiler Errors.
    /// </summary>
    public interface ICompilerErrorsUIService
    {
        /// <summary>
        /// Show compiler errors.
        /// </summary>
        /// <param name="infos">The diagnostics infos.</param>
        void ShowErrors(IEnumerable<IDiagnosticInfo> infos);

        /// <summary>
        /// Shows the Feedback window
        /// </summary>
        void Show();

        /// <summary>
        /// Hides the Feedback window
        /// </summary>
        /// <param name="clear">Indicates if feedback are to be cleared too.</param>
        void Hide(bool clear = false);

        /// <summary>
        /// Clears the Feedback
        /// </summary>
        void ClearErrors();
    }
}
