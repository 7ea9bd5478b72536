/*
 * Exposes a check box column of a PowerBuilderDataWindow, where a row counts as checked when its
 * cell holds the column's on value. The on and off strings are read from the data window's
 * description of the column at initialization and are re-read before each write. Every cell read
 * and write goes through the parent by ColumnID.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Remoting;
using System.Windows.Forms;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// Summary description for CheckBoxColumnTarget.
	/// </summary>

	[
		System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.CheckBox)),
		Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderCheckBoxColumnDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design")
	]

	public class CheckBoxColumnTarget : ColumnTarget, IDataGridCheckBoxTarget
	{
		#region CheckBox Interface Implementation

			/// <summary>
			/// Cached on and off cell strings; mOn is the value that IsChecked compares each cell
			/// against.
			/// </summary>
			private string mOn;
			private string mOff;
			
			private const string CHECKBOX_ON = "checkbox.on";
			private const string CHECKBOX_OFF = "checkbox.off";


		#region Methods

			public override void Initialize(string name, PowerBuilderDataWindow parent)
			{
				base.Initialize (name, parent);

				// GetProperty asks the parent to describe the qualified name, for example
				// 'paid.checkbox.on' for a column named paid.
				mOn = this.GetProperty(CHECKBOX_ON);
				mOff = this.GetProperty(CHECKBOX_OFF);
			}


			/// <summary>
			/// Indicates whether the Checkbox for a particular row is checked or not
			/// </summary>
			/// 
			public bool IsChecked(int row)
			{			
				// Any cell value other than mOn counts as unchecked, including the off value and a
				// blank cell.
				return string.Compare(mOn, this.DwParent.GetCellValue(row, this.ColumnID), StringComparison.InvariantCulture) == 0;
			}


			/// <summary>
			/// Sets the check state of the checkbox on the specified row
			/// </summary>
			/// 
			public void Check(int row, bool check)
			{
				if(check)
				{
					// Re-reading the property refreshes the cache, so later IsChecked calls
					// compare against the current on value.
					mOn = this.GetProperty(CHECKBOX_ON);
					this.DwParent.SetCellValue(row, this.ColumnID, mOn);
				}
				else
				{
					mOff = this.GetProperty(CHECKBOX_OFF);						
					this.DwParent.SetCellValue(row, this.ColumnID, mOff);
				}															
			}

			public override string GetValue(int row)
			{
				return this.DwParent.GetCellValue(row, this.ColumnID);
			}

		#endregion

		#endregion

	}
}
