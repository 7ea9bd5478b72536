using System.Collections.Generic;
using RaltaRix.Automation.Debugging;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Loads and saves the breakpoints of the workspace.
    /// </summary>
    public interface IBreakpointLoader
    {
        IEnumerable<BreakpointInfo> Load();

        void Save(IEnumerable<BreakpointInfo> breakpoints);
    }
}
