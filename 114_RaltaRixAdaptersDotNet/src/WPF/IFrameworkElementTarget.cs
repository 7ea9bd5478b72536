/*
 * Clicks a context menu item, chosen by index or by text, and reports the outcome as a bool.
 */
namespace RaltaRix.Adapters.DotNet.WPF
{
    public interface IFrameworkElementTarget
    {
        bool ClickContextMenuItem(int index);
        bool ClickContextMenuItem(string text);
    }
}
