/*
 * ListView target that reads and sets check states of warning list items. GetItemCheckState masks
 * the item's state and maps the result onto CheckState through the constants below.
 * SetItemCheckState accepts only Checked and Unchecked, and clicks the item's first subitem only
 * when the current state differs from the requested one.
 */
using System.ComponentModel;
using RaltaRix.Adapters.Facets.Controls;
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.Facets.Targets
{
    [Designer("RaltaRix.Adapters.Facets.Design.WarningListCtrlDesigner,RaltaRix.Adapters.Facets.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class WarningListCtrlTarget : ListView
    {
        //https://msdn.microsoft.com/en-us/library/windows/desktop/bb774754(v=vs.85).aspx
        private const int ImageStatBit = 12; //The Image state of an item (UNCHECKED, CHECKED)
        private const int UnCheckedState = 4096; //UNCHECKED
        private const int CheckedState = 8192; //CHECKED
        private const int InactiveUnCheckedState = 12288; //INACTIVEUNCHECKED
        private const int InactiveCheckedState = 16384; //INACTIVECHECKED

        public void SetItemCheckState(int index, CheckState state)
        {
            // Inactive and Indeterminate requests return silently, so only Checked and Unchecked
            // can be set.
            if (state == CheckState.InactiveChecked || state == CheckState.InactiveUnchecked || state == CheckState.Indeterminate)
                return;

            var item = mItems[index];
            // For example, an Unchecked item asked to become Checked gets one
            // PerformSubItemClick(0), and an item already Checked gets none.
            if (GetItemCheckState(index) != state)
            {
                item.PerformSubItemClick(0);
            }
        }

        public CheckState GetItemCheckState(int index)
        {
            var item = mItems[index];
            // The masked state value is compared against the four constants; any other value maps
            // to Indeterminate.
            var state = item.GetState(61440);

            switch (state)
            {
                case UnCheckedState:
                    return CheckState.Unchecked;
                case CheckedState:
                    return CheckState.Checked;
                case InactiveUnCheckedState:
                    return CheckState.InactiveUnchecked;
                case InactiveCheckedState:
                    return CheckState.InactiveChecked;
                default:
                    return CheckState.Indeterminate;
            }
        }
    }
}
