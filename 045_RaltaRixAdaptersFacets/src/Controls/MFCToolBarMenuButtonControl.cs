/*
 * Button control that asks its target to click a top-level menu item by index.
 */
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Facets.Interfaces;

namespace RaltaRix.Adapters.Facets.Controls
{
    public class MFCToolBarMenuButtonControl : Button
    {
        public void PerformClickTopLevelItem(int itemIndex)
        {
            var target = VerifyTarget() as IMFCToolBarMenuButtonTarget;
            target.PerformClickTopLevelItem(itemIndex);
        }
    }
}
