using System;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.TypeManagement;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// DataGrid ComputedField control: a value the grid computes for each row.
	/// </summary>
	[ToolboxBitmap(typeof(Label))]
	public class ComputedField : DataGridChild
	{
		#region ComputedField Helpers
		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="ComputedField"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IDataGridComputedFieldTarget);
		}
		#endregion

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets the computed value for the specified row.")]
		public string GetValue(int row)
		{
			return VerifyDataWindowControlTarget().GetValue(row);
		}
	}
}
