/*
 * Wraps a list box column of a PowerBuilderDataWindow and mirrors the combo box column. Values
 * come back as display text, while count and selection apply per column, all through the parent
 * and ColumnID.
 */
using System.ComponentModel;
using System.Drawing;

using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// Summary description for ListBoxColumnTarget.
	/// </summary>
	[
		System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.ListBox)),
		Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderListBoxColumnDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design")
	]

	public class ListBoxColumnTarget : ColumnTarget, IDataGridListBoxTarget
	{
		#region Properties

		public int Count
		{
			get { return this.DwParent.GetCount(this.ColumnID); }
		}

		public int SelectedIndex
		{
			get { return this.DwParent.GetSelectedIndex(this.ColumnID); }
			set { this.DwParent.SetSelectedIndex(this.ColumnID, value); }
		}


		#endregion


		#region Methods

		public override string GetValue(int row)
		{
			// Returns display text rather than the raw value that ColumnTarget.GetValue reads.
			return this.GetDisplayValue(row);
		}


		public string GetDisplayValue(int row)
		{
			return this.DwParent.GetDisplayValue(row, this.ColumnID);
		}
		

		public string DescribeData()
		{
			return this.DwParent.DescribeData(this.ColumnID);
		}


		public int SelectItemByText(string strSearchValue)
		{
            // Passes back the parent's integer result for a selection made by text.
            return this.DwParent.SetSelectedIndex(this.ColumnID, strSearchValue);
		}
		#endregion
	}
}
