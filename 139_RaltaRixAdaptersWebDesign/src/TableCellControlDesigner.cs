/*
 * Designer for table cell controls that blocks deleting a cell that has a cell schema and shows a
 * message sending the user to the Table Designer instead; cells without a schema are destroyed by
 * the base designer.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Adapters.Web.Controls;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for TableCellControlDesigner.
	/// </summary>
	public sealed class TableCellControlDesigner : ControlDesigner
	{
		public TableCellControlDesigner()
		{	}

		public override bool InvokeDestroyControl()
		{
			TableCell tableCellControl = (TableCell)this.Control;
			if (tableCellControl.CellSchema != null)
			{
				UIService.ShowMessage(
					"You cannot delete cell controls from here.  Cell must be deleted using the Table Designer."
				);
				return false;
			}

			return base.InvokeDestroyControl ();
		}

	}
}
