/*
 * Panel target that invokes a context menu item named by a string.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface IContextMenuPanelTarget : IPanelTarget
    {
        void InvokeMenuItem(string menu);
    }
}
