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
	/// Base class of the DataGrid columns: a child of the grid that holds one value a row.
	/// </summary>
	[ToolboxBitmap(typeof(TextBox))]
	public class Column : DataGridChild
	{
		#region Column Helpers
		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="Column"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IDataGridColumnTarget);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridColumnTarget ColumnTarget
		{
			get{return DataGridChildTarget as IDataGridColumnTarget;}
		}
		#endregion

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets the column value for the specified row.")]
		public string GetValue(int row)
		{
			VerifyDataWindowControlTarget();
			return ColumnTarget.GetValue(row);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Sets the column value for the specified row.")]
		public void SetValue(int row, string value)
		{
			VerifyDataWindowControlTarget();
			ColumnTarget.SetValue(row, value);
		}
	}
}
