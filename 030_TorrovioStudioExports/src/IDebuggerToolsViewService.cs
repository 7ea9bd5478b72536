using System.Windows.Controls;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Provides the view of the debugger tools.
    /// </summary>
    public interface IDebuggerToolsViewService
    {
        ContentControl GetDebuggerToolsView();
    }
}
