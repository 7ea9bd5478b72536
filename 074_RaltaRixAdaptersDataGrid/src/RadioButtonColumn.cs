/*
 * Forwards per-row radio button queries and selections for a grid column to a partner that
 * implements IDataGridRadioButtonTarget. Every member passes its row index through unchanged. None
 * of them calls VerifyDataWindowControlTarget first; they reach the partner only through
 * RadioButtonColumnTarget.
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
	/// DataGrid RadioButtonColumn Control
	/// </summary>
	[ToolboxBitmap(typeof(RadioButton))]
	public class RadioButtonColumn : Column
	{
		#region RadioButtonColumn Helpers
		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="RadioButtonColumn"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			// Narrows the allowed target from the base IDataGridChildTarget to the radio button
			// interface.
			return typeof(IDataGridRadioButtonTarget);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridRadioButtonTarget RadioButtonColumnTarget
		{
			// Casts the child target a second time, so the partner must implement both interfaces.
			// Otherwise this is null and each call below throws NullReferenceException.
			get{return DataGridChildTarget as IDataGridRadioButtonTarget;}
		}
		#endregion

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Returns selected radiobutton index/position")]
		public int SelectedIndex(int row)
		{
			// The index and the text of the selected button come from separate partner calls, so
			// SelectedIndex and SelectedItem for one row are read independently.
			return RadioButtonColumnTarget.SelectedIndex(row);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Returns selected radiobutton Text/Description")]
		public string SelectedItem(int row)
		{
			return RadioButtonColumnTarget.SelectedItem(row);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Select the radiobutton having given Text/Description")]
		public void SelectItemByText(int row,string strText)
		{
			RadioButtonColumnTarget.SelectItemByText(row, strText);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Select the radiobutton having given Name/ID")]
		public void SelectItemByName(int row,string strName)
		{
			// Matches on the button's name, whereas SelectItemByText matches on its display text.
			RadioButtonColumnTarget.SelectItemByName(row, strName);
		}
	}
}
