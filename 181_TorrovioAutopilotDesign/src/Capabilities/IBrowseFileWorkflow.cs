/*
 * Workflow that lets the user browse to a file and exposes the chosen path.
 */
using Torrovio.RaltaRix.Services;

namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface IBrowseFileWorkflow : IWorkflow
    {
        string SelectedFilePath { get; }
    }
}
