using System.ComponentModel;
using System.Drawing;

using RaltaRix.Automation;
using RaltaRix.Design;

namespace RaltaRix.Controls.ComparisonOperators
{
	/// <summary>
	/// Equals Component.  Compares equality between a connected value and a static value.
	/// </summary>
	[ToolboxItemNameAttribute("Equals"),
	ToolboxBitmapAttribute(typeof(Equals), "Equals.bmp"),
	ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	public class Equals : CompareConnectedTypeToStaticValue
	{
		/// <summary>
		/// Gets the block text.
		/// </summary>
		/// <value></value>
		/// <returns>"=="</returns>
		public override string BlockText
		{
			get{ return "=="; }
		}

		/// <summary>
		/// Performs comparison.
		/// </summary>
		/// <param name="value1">The first value.</param>
		/// <param name="value2">The second value.</param>
		/// <returns></returns>
		protected override bool DoComparison(object value1, object value2)
		{
			return object.Equals(value1, value2);
		}
	}
}
