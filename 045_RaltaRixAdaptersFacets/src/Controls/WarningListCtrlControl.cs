/*
 * Defines CheckState and a ListView control that forwards per-item check-state reads and writes to
 * WarningListCtrlTarget by item index.
 */
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Facets.Targets;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Facets.Controls
{
    // Specifies the CheckBox state this enum is used in the WarningListCtrl
    public enum CheckState
    {
        Checked,
        Unchecked,
        InactiveChecked,
        InactiveUnchecked,
        Indeterminate,
    }

    public class WarningListCtrlControl : ListView
    {
        /// <summary>
        /// Null when the control target is not a WarningListCtrlTarget.
        /// </summary>
        private WarningListCtrlTarget ListCtrlTarget => ControlTarget as WarningListCtrlTarget;

        public void SetItemCheckState(int index, CheckState state)
        {
            ListCtrlTarget.SetItemCheckState(index, state);
        }

        public CheckState GetItemCheckState(int index)
        {
            return ListCtrlTarget.GetItemCheckState(index);
        }
    }
}
