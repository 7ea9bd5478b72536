using RaltaRix.Adapters.Windows;
using Torrovio.Applications.Design.Models;

namespace Torrovio.Applications.Design.Services;

public interface IProcessManagementService
{
    /// <summary>
    /// AddWindowNode and RemoveWindowNode keep the window tree in step with windows as they appear
    /// and close.
    /// </summary>
    WindowTreeNode AddWindowNode(IWindow window);

    void RemoveWindowNode(IWindow window);

    /// <summary>
    /// Attaches and detaches the given adapter from the model
    /// </summary>
    /// <param name="adapter">The adapter</param>
    void AttachToAdapter(IWindowsAdapter adapter, IList<WindowTreeNode> windowNodes);

    /// <summary>
    /// Gets the window node for the given window handle
    /// </summary>
    /// <param name="handle">The window hanlde</param>
    /// <returns></returns>
    WindowTreeNode GetWindowNode(nint handle);

    /// <summary>
    /// Returns data for every process node currently tracked.
    /// </summary>
    IEnumerable<ProcessNodeData> GetAllProcessNodeData();
}
