/*
 * Block shown as "<" that converts both values to double and succeeds when the first is smaller.
 * Since null converts to 0, an unconnected value against the default static value 0 gives 0 < 0,
 * which is false. Values that cannot become a double throw InvalidCastException.
 */
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls.ComparisonOperators
{
	/// <summary>
	/// LessThan Component.  Compares equality between a connected value and a static value.
	/// </summary>
	[ToolboxItemNameAttribute("Less Than"), 
	ToolboxBitmapAttribute(typeof(LessThan), "LessThan.bmp"), 
	ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	public class LessThan : CompareNumberToStaticValue
	{
		/// <summary>
		/// Gets the block text.
		/// </summary>
		/// <value></value>
		/// <returns>"&lt;"</returns>
		public override string BlockText
		{
			get{ return "<"; }
		}

		/// <summary>
		/// Performs comparison.
		/// </summary>
		/// <param name="value1">The first value.</param>
		/// <param name="value2">The second value.</param>
		/// <returns></returns>
		protected override bool DoComparison(object value1, object value2)
		{
			double dbl1 = SafeConvertToDouble(value1);
			double dbl2 = SafeConvertToDouble(value2);
			return dbl1 < dbl2;
		}
	}
}
