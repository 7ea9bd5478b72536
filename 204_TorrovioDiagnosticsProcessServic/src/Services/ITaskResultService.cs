/*
 * Turns a diagnostic task into a list of result strings.
 */
using System.Collections.Generic;
using Torrovio.Diagnostics.ProcessService.Tasks;

namespace Torrovio.Diagnostics.ProcessService.Services
{
    public interface ITaskResultService
    {
        List<string> TaskResults(IDiagnosticTask task);
    }
}
