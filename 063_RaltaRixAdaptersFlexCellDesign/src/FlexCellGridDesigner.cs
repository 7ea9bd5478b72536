/*
 * Supplies the Grid control type to the base WindowDesigner by overriding its control type lookup.
 */
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.FlexCell.Design
{
    /// <summary>
    /// A special adapter designer for the FlexCell grid.
    /// </summary>
    public class FlexCellGridDesigner : WindowDesigner
    {
        /// <summary>
        /// Gets the Windows Forms control.
        /// If the object isn't a Window Forms control then it should return null.
        /// </summary>
        /// <returns>A Windows Forms type object.</returns>
        public override System.Type GetControlType()
        {
            // Always returns the Grid type itself, never an instance and never null, whatever the
            // designer's state.
            return typeof(Grid);
        }
    }
}
