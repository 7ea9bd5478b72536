/*
 * Exposes reading and writing of check box states in tree grid cells by handing each call to the
 * control's target. Both public methods first obtain the target through
 * VerifyTreeGridCellCheckBoxTarget. If it does not implement ITreeGridCellCheckBoxTarget, they log
 * a trace message and throw, so the target is never called in that case.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Security;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// The RaltaRix adapter used to interact with the check boxes of Windows TreeGrid cells.
    /// </summary>
    [ToolboxItem(false)]
    [System.Drawing.ToolboxBitmap(typeof(DataGridView))]
    public class TreeGridEx : TreeGrid
    {
        private ITreeGridCellCheckBoxTarget TreeGridCellCheckBoxTarget => ControlTarget as ITreeGridCellCheckBoxTarget;
        /// <summary>
        /// The `as` cast yields null, not an exception, when the object from VerifyTarget does not
        /// implement the interface. Callers must check for null. Derived classes may override this
        /// to supply the target differently.
        /// </summary>
        protected virtual ITreeGridCellCheckBoxTarget VerifyTreeGridCellCheckBoxTarget()
        {
            return VerifyTarget() as ITreeGridCellCheckBoxTarget;
        }

        #region Public Adapter Members
        /// <summary>
        /// Returns the grid cell CheckBox state.
        /// </summary>
        /// <param name="row">Row Index</param>
        /// <param name="column">Column Index</param>
        /// <param name="path">Node Path.</param>
        /// <returns>Boolean value of grid cell CheckBox.</returns>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Returns the grid cell CheckBox state.")]

        public bool GetChecked(int row, int column, string path)
        {
            ITreeGridCellCheckBoxTarget target = VerifyTreeGridCellCheckBoxTarget();
            // A null target is first traced under the WINDOWS category and then raised as an
            // ApplicationException. Both messages include the control handle from GetHandle.
            if (target == null)
            {
                Diagnostic.TraceInfo(TraceCategory.WINDOWS, (IDesignComponent)Adapter, this, $"Control [{GetHandle()}] is not a ITreeGridCellCheckBoxTarget");
                throw new ApplicationException($"Control [{GetHandle()}] is not a ITreeGridCellCheckBoxTarget");
            }

            // Row, column and path are passed to the target unchanged, with no range or null
            // checks here.
            return target.GetChecked(row, column, path);
        }

        /// <summary>
        /// Sets the check state of the grid cell CheckBox.
        /// </summary>
        /// <param name="row">Row Index</param>
        /// <param name="column">Column Index</param>
        /// <param name="value">Boolean value.</param>
        /// <param name="path">Node Path.</param>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Sets the check state of the grid cell CheckBox.")]

        public void SetChecked(int row, int column, bool value, string path)
        {
            // This is the same guard as in GetChecked, so no check state is written unless the
            // target supports the interface.
            ITreeGridCellCheckBoxTarget target = VerifyTreeGridCellCheckBoxTarget();
            if (target == null)
            {
                Diagnostic.TraceInfo(TraceCategory.WINDOWS, (IDesignComponent)Adapter, this, $"Control [{GetHandle()}] is not a ITreeGridCellCheckBoxTarget");
                throw new ApplicationException($"Control [{GetHandle()}] is not a ITreeGridCellCheckBoxTarget");
            }

            // The target applies the value and returns nothing, so any failure can only surface as
            // an exception from the target.
            target.SetChecked(row, column, value, path);
        }
        #endregion
    }
}
