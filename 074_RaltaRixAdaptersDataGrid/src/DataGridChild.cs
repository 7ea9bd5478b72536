/*
 * Base for grid column adapters. It narrows the wrapped target to IDataGridChildTarget and gives
 * subclasses two ways to reach it: one through VerifyTarget and one through the Target property.
 */
using System;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.TypeManagement;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.DataGrid
{
	/// <summary>
	/// Base class for all Control DataGrid columns.
	/// </summary>
	[ToolboxBitmap(typeof(Panel))]
	public class DataGridChild : MatchControl
	{
		#region DataGridChild Helpers
		/// <summary>
		/// Returns the VerifyTarget result cast to IDataGridChildTarget, or null when that result
		/// does not implement it. Subclasses call it before touching their typed target.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridChildTarget VerifyDataWindowControlTarget()
		{
			//We can't rely on the Target property because it will cause the sub-classes
			//	to be found again
			return VerifyTarget() as IDataGridChildTarget;
		}

		/// <summary>
		/// Per base docs.
		/// </summary>
		/// <returns>The <see cref="Type"/> of the native toolkit-specific control wrapped by this <see cref="DataGridChild"/> class.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IDataGridChildTarget);
		}

		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		protected IDataGridChildTarget DataGridChildTarget
		{
			get{return Target as IDataGridChildTarget;}
		}
		#endregion
	}
}
