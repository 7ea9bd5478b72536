/*
 * A text-box column of a data window whose cells are read and written through the parent's cell
 * accessors, keyed by row and by this column's ColumnID.
 */
using System.Drawing;
using Torrovio.Remoting;
using RaltaRix.Adapters.DataGrid;
using System.ComponentModel;

namespace RaltaRix.Adapters.PowerBuilder
{
	[ToolboxBitmap(typeof(System.Windows.Forms.TextBox))]
    [Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderTextBoxColumnDesigner,RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class TextBoxColumnTarget : ColumnTarget, IDataGridTextBoxTarget
	{
        public override string GetText(int row)
        {
            return DwParent.GetCellValue(row, ColumnID);
        }

        public string GetText(int row, int length)
        {
            return DwParent.GetCellValue(row, ColumnID, length);
        }

        public void SetText(int row, string value)
        {
            DwParent.SetCellValue(row, ColumnID, value);
        }

        public override string GetValue(int row)
        {
            // Value and text are the same string here, so a cell holding "12.50" returns "12.50"
            // from both methods.
            return GetText(row);
        }
    }
}
