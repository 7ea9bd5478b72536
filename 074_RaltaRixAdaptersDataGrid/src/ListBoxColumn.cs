/*
 * Exposes a grid list box column by forwarding every call to a partner object. Each public member
 * calls VerifyDataWindowControlTarget and ignores what it returns. It then reaches the same
 * partner again through ListBoxColumnTarget. Reads and selection changes both go to the partner,
 * so this class holds no list state of its own.
 */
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
	/// DataGrid ListBoxColumn control
	/// </summary>
	[ToolboxBitmap(typeof(ListBox))]
	public class ListBoxColumn : Column
	{
		#region ListBoxColumn Helpers
		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="ListBoxColumn"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			// Overrides the base IDataGridChildTarget type, so the allowed target for this column
			// is the list box interface.
			return typeof(IDataGridListBoxTarget);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridListBoxTarget ListBoxColumnTarget
		{
			// This makes two casts in a row, and the two interfaces are unrelated, so Target must
			// implement both IDataGridChildTarget and IDataGridListBoxTarget. If either cast
			// fails, this yields null and the members below throw NullReferenceException.
			get{return DataGridChildTarget as IDataGridListBoxTarget;}
		}
		#endregion

		/// <summary>
		/// Returns the number of items in the list
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets the count of items in the ListBox list.")]
		public int Count
		{
			get
			{
				// The verify call runs first and its return value is dropped; the target is
				// fetched again on the next line.
				VerifyDataWindowControlTarget();
				return ListBoxColumnTarget.Count;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets or sets the selected item for the ListBox list.")]
		public int SelectedIndex
		{
			get
			{
				VerifyDataWindowControlTarget();
				return ListBoxColumnTarget.SelectedIndex;
			}
			set
			{
				VerifyDataWindowControlTarget();
				// The new index goes straight to the partner; no range check against Count happens
				// here.
				ListBoxColumnTarget.SelectedIndex = value;
			}
		}

		/// <summary>
		/// Gets the display value for the specified row
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets the ListBox display value for the specified row.")]
		public string GetDisplayValue(int row)
		{
			VerifyDataWindowControlTarget();
			return ListBoxColumnTarget.GetDisplayValue(row);
		}

		/// <summary>
		/// Returns the data in a delimited format
		/// </summary>
		/// <returns></returns>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		[ToolboxItem(false)]
		[Description("Describes the data available in the ListBox for all rows.")]
		public string DescribeData()
		{
			VerifyDataWindowControlTarget();
			// The delimiter and layout of the returned text are decided by the partner's
			// DescribeData.
			return ListBoxColumnTarget.DescribeData();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Set the list item by matching a string, return the selected index.")]
		public int SelectItemByText(string strSearchValue)
		{
			VerifyDataWindowControlTarget();
			// Returns whatever index the partner reports after matching strSearchValue.
			return ListBoxColumnTarget.SelectItemByText(strSearchValue);
		}
	}
}
