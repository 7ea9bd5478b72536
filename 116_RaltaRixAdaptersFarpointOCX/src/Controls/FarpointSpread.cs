/*
 * Declares grid control classes for several Spread versions with no members of their own. Three
 * inherit everything from DataGrid.DataGrid, one from Adapters.Controls.Control, and the 80
 * variant adds toolbox and designer attributes.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.DotNetControls;

namespace RaltaRix.Adapters.FarpointOCX.Controls
{
    public class FarPointSpread25 : DataGrid.DataGrid
    {
    }

    public class FarPointSpread30 : DataGrid.DataGrid
    {
    }

    public class FarpointSpread70 : Adapters.Controls.Control
    {
    }

    [ToolboxBitmap(typeof(DataGridView))]
    [DesignerCategory("Code")]
    public class FarPointSpread80 : DataGrid.DataGrid
    {
    }
}
