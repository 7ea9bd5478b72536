/*
 * Gives row-based read and write access to a grid text box column by forwarding to a partner that
 * implements IDataGridTextBoxTarget. Each public method first calls VerifyDataWindowControlTarget
 * and discards its result. It then reaches the partner through TextBoxColumnTarget, which casts
 * the child target to the text box interface.
 */
using System;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.TypeManagement;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DataGridSharedTypes;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// DataGrid TextBoxColumn control
	/// </summary>
	[ToolboxBitmap(typeof(TextBox))]
	public class TextBoxColumn : Column
	{
		#region TextBoxColumn Helpers
		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="TextBoxColumn"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			// Overrides the base IDataGridChildTarget type so that only text box partners are
			// allowed.
			return typeof(IDataGridTextBoxTarget);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridTextBoxTarget TextBoxColumnTarget
		{
			// Null when the partner lacks either IDataGridChildTarget or IDataGridTextBoxTarget,
			// in which case the methods below throw NullReferenceException.
			get{return DataGridChildTarget as IDataGridTextBoxTarget;}
		}
		#endregion

		/// <summary>
		/// Returns the TextBox Text String for the specified row
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets the TextBox value for the specified row.")]
		public string GetText(int row)
		{
			VerifyDataWindowControlTarget();
			return TextBoxColumnTarget.GetText(row);
		}

		/// <summary>
		/// Returns the TextBox Text String for the specified row
		/// </summary>
		/// <param name="row"></param>
		/// <returns></returns>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Gets the TextBox value for the specified row.")]
		public string GetText(int row, int length)
		{
			VerifyDataWindowControlTarget();
			// The length argument is handed to the partner untouched; how it shortens the text is
			// up to the partner.
			return TextBoxColumnTarget.GetText(row, length);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Sets the value of the TextBox in the specified row")]
		public void SetText(int row, string value)
		{
			VerifyDataWindowControlTarget();
			// Writes go to the partner for the given row and nothing is cached here, so a later
			// GetText reads back whatever the partner holds.
			TextBoxColumnTarget.SetText(row, value);
		}
	}
}
