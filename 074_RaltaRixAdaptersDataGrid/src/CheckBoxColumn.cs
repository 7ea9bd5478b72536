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
	/// DataGrid CheckBoxColumn control
	/// </summary>
	[ToolboxBitmap(typeof(CheckBox))]
	public class CheckBoxColumn : Column
	{
		#region CheckBoxColumn Helpers
		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="CheckBoxColumn"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IDataGridCheckBoxTarget);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridCheckBoxTarget CheckBoxColumnTarget
		{
			get{return DataGridChildTarget as IDataGridCheckBoxTarget;}
		}
		#endregion

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Checks or unchecks the check box of the specified row.")]
		public void Check(int row, bool check)
		{
			VerifyDataWindowControlTarget();
			CheckBoxColumnTarget.Check(row, check);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Returns whether the check box of the specified row is checked.")]
		public bool IsChecked(int row)
		{
			VerifyDataWindowControlTarget();
			return CheckBoxColumnTarget.IsChecked(row);
		}
	}
}
