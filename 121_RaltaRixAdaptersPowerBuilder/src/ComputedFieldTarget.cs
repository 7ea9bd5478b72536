/*
 * Reads the values of a computed field in a PowerBuilderDataWindow. The field has no column ID, so
 * it is looked up by its name instead.
 */
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.DataGrid;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// Summary description for ComputedFieldTarget.
	/// </summary>

	[
		System.Drawing.ToolboxBitmap(typeof(System.Data.DataSet)),
		Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderComputedFieldDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design")
	]

	public class ComputedFieldTarget : DataGridChildTarget, IDataGridComputedFieldTarget, IDataGridChildTarget
	{
		#region Methods

			/// <summary>
			/// Returns the value of specified computed field.
			/// </summary>
			/// <param name="row">Row number</param>
			/// 
			public override string GetValue(int row)
			{
				string error;
				// The error text returned by the parent is discarded; only the value reaches the
				// caller.
				return this.DwParent.GetCellValue(row, this.Name, out error);
			}

		#endregion
	}
}
