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
	/// DataGrid ComboBoxColumn control
	/// </summary>
	[ToolboxBitmap(typeof(ComboBox))]
	public class ComboBoxColumn : Column
	{
		#region ComboBoxColumn Helpers
		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="ComboBoxColumn"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IDataGridComboBoxTarget);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridComboBoxTarget ComboBoxColumnTarget
		{
			get{return DataGridChildTarget as IDataGridComboBoxTarget;}
		}
		#endregion

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets the count of items in the ComboBox list.")]
		public int Count
		{
			get
			{
				VerifyDataWindowControlTarget();
				return ComboBoxColumnTarget.Count;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets or sets the selected item for the ComboBox list.")]
		public int SelectedIndex
		{
			get
			{
				VerifyDataWindowControlTarget();
				return ComboBoxColumnTarget.SelectedIndex;
			}
			set
			{
				VerifyDataWindowControlTarget();
				ComboBoxColumnTarget.SelectedIndex = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets the ComboBox display value for the specified row.")]
		public string GetDisplayValue(int row)
		{
			VerifyDataWindowControlTarget();
			return ComboBoxColumnTarget.GetDisplayValue(row);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Sets the ComboBox display value for the specified row.")]
		public void SetDisplayValue(int row, string value)
		{
			VerifyDataWindowControlTarget();
			ComboBoxColumnTarget.SetDisplayValue(row, value);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		[Description("Describes the data available in the ComboBox for all rows.")]
		public string DescribeData()
		{
			VerifyDataWindowControlTarget();
			return ComboBoxColumnTarget.DescribeData();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Set the list item by matching a string, return the selected index.")]
		public int SelectItemByText(string strSearchValue)
		{
			VerifyDataWindowControlTarget();
			return ComboBoxColumnTarget.SelectItemByText(strSearchValue);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Set the list item by matching an expression, return the selected index.")]
		public int SelectItemByExpression(string strExpression)
		{
			VerifyDataWindowControlTarget();
			return ComboBoxColumnTarget.SelectItemByExpression(strExpression);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		[Description("Returns a calculated value from the underlying DataWindow.")]
		public string DataWindowDescribe(string strExpression)
		{
			VerifyDataWindowControlTarget();
			return ComboBoxColumnTarget.DataWindowDescribe(strExpression);
		}
	}
}
