/*
 * Gives a grid control a way to read a cell's tooltip text: it resolves its target through
 * VerifyTarget, casts it to IRaldaLinDataGridTarget and passes the row and column through
 * unchanged.
 */
using RaltaRix;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.DotNet.WPF.RaldaLin;

namespace RaltaRix.Adapters.DotNet.WPF.RaldaLin.Controls
{
    public class RaldaLinDataGrid  : Grid
    {
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual string GetCellToolTipText(int row, int column)
        {
            IRaldaLinDataGridTarget raldaLinDataGridTarget = VerifyRaldaLinDataGridTarget();
            return raldaLinDataGridTarget.GetCellToolTipText(row, column);
        }

        [MemberVisibility(MemberVisibilityLevel.Autonomous)]
        public virtual IRaldaLinDataGridTarget VerifyRaldaLinDataGridTarget()
        {
            // The as cast returns null instead of throwing when the target does not implement the
            // interface.
            return VerifyTarget() as IRaldaLinDataGridTarget;
        }
    }
}
