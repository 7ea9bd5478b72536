using System.ComponentModel;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.JWalk.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.JWalk.Controls
{
    /// <summary>
    /// Lets automation designers read cells publicly, while SetCellValue has Friend visibility.
    /// </summary>
    public class JWListBoxControl : RaltaRix.Adapters.Controls.ListBox
    {
        /// <summary>
        /// Gets the value of the given cell.
        /// </summary>
        /// <param name="row">The row</param>
        /// <param name="column">The column index</param>
        /// <returns>The value of the sell</returns>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Gets the value of the given cell.")]
        public string GetCellValue(int row, int column)
        {
            // The "as" cast gives null when the target does not implement IGridTarget, and the
            // call on the next line then throws NullReferenceException.
            IGridTarget target = VerifyGridTarget();
            return target.GetCellValue(row, column);
        }

        /// <summary>
        /// Sets the value of the given cell.
        /// </summary>
        /// <param name="row">The row</param>
        /// <param name="column">The column index</param>
        /// <param name="value">The value to set to the cell</param>
        [MemberVisibility(MemberVisibilityLevel.Friend)]
        [Description("Sets the value of the given cell.")]
        public virtual void SetCellValue(int row, int column, string value)
        {
            IGridTarget target = VerifyGridTarget();
            target.SetCellValue(row, column, value);
        }

        /// <summary>
        /// Returns null when the verified target is some other type, rather than throwing.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Family)]
        protected virtual JWListBoxTarget VerifyJWListBoxTarget()
        {
            return VerifyTarget() as JWListBoxTarget;
        }
        [MemberVisibility(MemberVisibilityLevel.Family)]
        protected virtual IGridTarget VerifyGridTarget()
        {
            return VerifyTarget() as IGridTarget;
        }
    }
}
