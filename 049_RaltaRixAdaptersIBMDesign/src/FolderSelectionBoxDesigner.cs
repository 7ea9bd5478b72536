/*
 * Overrides WindowDesigner so FolderSelectionBoxDesigner reports a Grid as its control type.
 */
using RaltaRix.Adapters.Windows.Design;
using System;

using Grid = RaltaRix.Adapters.Controls.Grid;

namespace RaltaRix.Adapters.IBM.Design
{
    public class FolderSelectionBoxDesigner : WindowDesigner
    {
        public override Type GetControlType()
        {
            // Grid here is the aliased RaltaRix.Adapters.Controls.Grid.
            return typeof(Grid);
        }
    }
}
