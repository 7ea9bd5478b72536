/*
 * Tab strip target that adds checking whether a tab has an icon and closing a tab, each reporting
 * a bool.
 */
namespace RaltaRix.Adapters.Targets
{
    public interface ITabStripExTarget : ITabStripTarget
    {
        bool TabContainsIcon(int tabIndex);
        bool CloseTab(int index);
    }
}
