/*
 * Base for numeric comparisons: SecondValue starts as the integer 0, and FirstValue is overridden
 * only to attach input attributes while the value is still stored by the base class.
 */
using RaltaRix.Design;

namespace RaltaRix.Controls.ComparisonOperators
{
	/// <summary>
	/// Abstract base class that compares numbers to a static value.
	/// </summary>
	public abstract class CompareNumberToStaticValue : CompareToStaticValue
	{
		public CompareNumberToStaticValue()
		{
			SecondValue = 0;
		}

		/// <summary>
		/// Gets or sets the first value.
		/// </summary>
		/// <value>The first value.</value>
		[SingleInputAttribute()]
		[BehaveAsTypeAttribute(typeof(double))]
		public override object FirstValue
		{
			get
			{
				return base.FirstValue;
			}
			set
			{
				base.FirstValue = value;
			}
		}
	}
}
