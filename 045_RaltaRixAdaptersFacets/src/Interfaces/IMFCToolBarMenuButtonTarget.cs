/*
 * Contract for targets that click a top-level menu item by index.
 */
namespace RaltaRix.Adapters.Facets.Interfaces
{
    public interface IMFCToolBarMenuButtonTarget
    {
        void PerformClickTopLevelItem(int itemIndex);
    }
}
