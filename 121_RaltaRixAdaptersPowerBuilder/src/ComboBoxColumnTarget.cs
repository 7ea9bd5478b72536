/*
 * Wraps a drop-down column of a PowerBuilderDataWindow. Row values are read as display text rather
 * than stored data. The item count, the selection and the describe queries are keyed by ColumnID
 * alone, not by row, and the parent data window answers all of them.
 */
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// Summary description for ComboBoxColumnTarget.
	/// </summary>

	[
		System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.ComboBox)),
		Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderComboBoxColumnDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design")
	]

	public class ComboBoxColumnTarget : ColumnTarget, IDataGridComboBoxTarget
	{
		#region Properties

			/// <summary>
			/// The count comes from the parent for the column as a whole and does not depend on any
			/// row.
			/// </summary>
			public int Count
			{
				get
				{
					return this.DwParent.GetCount(this.ColumnID);
				}
			}
        
			public int SelectedIndex
			{
				get { return this.DwParent.GetSelectedIndex(this.ColumnID); }
				set { this.DwParent.SetSelectedIndex(this.ColumnID, value); }
			}
		#endregion

		#region Methods

			/// <summary>
			/// Replaces the base raw-cell read, so GetValue on this column yields display text
			/// instead of the stored value that ColumnTarget returns.
			/// </summary>
			public override string GetValue(int row)
			{
				return this.GetDisplayValue(row);
			}
	
	
			/// <summary>
			/// GetDisplayValue returns the dw display value for the
			/// combobox at specified row.
			/// 
			/// If a dw value is 1 and the dw display value is "Jan",
			/// calling this method will return "Jan".
			/// </summary>
			/// <param name="row">the row of the dw where the ComboBox exists</param>
			/// <returns>string display value</returns>
			public string GetDisplayValue(int row)
			{
				return this.DwParent.GetDisplayValue(row, this.ColumnID);
			}
			

			public void SetDisplayValue(int row, string value)
			{
				// Writes through the same SetCellValue call that ColumnTarget.SetValue uses.
				this.DwParent.SetCellValue(row, this.ColumnID, value);
			}
		

		public string DescribeData()
		{
			return this.DwParent.DescribeData(this.ColumnID);
		}


		public int SelectItemByText(string strSearchValue)
		{
            // Returns whatever integer the parent's text-based SetSelectedIndex overload reports.
            return this.DwParent.SetSelectedIndex(this.ColumnID, strSearchValue);
		}


		public int SelectItemByExpression(string strExpression)
		{
            return this.DwParent.SetSelectedIndexByExpression(this.ColumnID, strExpression);
		}


		public string DataWindowDescribe(string strExpression)
		{
			return this.DwParent.DataWindowDescribe(this.ColumnID, strExpression);
		}
		#endregion
	}
}
