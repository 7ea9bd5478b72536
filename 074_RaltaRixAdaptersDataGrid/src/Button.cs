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
	/// DataGrid Button control
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.Button))]
	public class Button : DataGridChild
	{
		#region Button Helpers
		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="Button"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IDataGridButtonTarget);
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridButtonTarget ButtonTarget
		{
			get{return DataGridChildTarget as IDataGridButtonTarget;}
		}
		#endregion

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Basic)]
		[Description("Performs the action associated with clicking the button.")]
		public void PerformButtonClick()
		{
			VerifyDataWindowControlTarget();
			ButtonTarget.PerformButtonClick();
		}
	}
}
