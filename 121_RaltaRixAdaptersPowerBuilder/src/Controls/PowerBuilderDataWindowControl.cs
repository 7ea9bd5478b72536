/*
 * A data-grid control that adds one script-callable action, clicking a named button in a given
 * row, and forwards that action to its verified target viewed as an
 * IVirtualPowerBuilderGridTarget.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.PowerBuilder;
using RaltaRix.Adapters.PowerBuilder.Interfaces;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.PowerBuilder.Controls
{
    [ToolboxBitmap(typeof(DataGridView))]
    [DesignerCategory("Code"), ToolboxItem(false)]
    public class PowerBuilderDataWindowControl : RaltaRix.Adapters.DataGrid.DataGrid
    {
        /// <summary>
        /// Uses as, so a verified target that lacks IVirtualPowerBuilderGridTarget gives null
        /// instead of a cast exception; being virtual, derived controls can return another target.
        /// </summary>
        protected virtual IVirtualPowerBuilderGridTarget VerifyDataGridChildTarget() => VerifyTarget() as IVirtualPowerBuilderGridTarget;

        [MemberVisibility(MemberVisibilityLevel.ScriptAccessible)]
        public void PerformButtonClickInRow(int row, string name)
        {
            // The target is looked up again on every call, and row and name pass through
            // unchanged.
            VerifyDataGridChildTarget().PerformButtonClickInRow(row, name);
        }
    }
}
