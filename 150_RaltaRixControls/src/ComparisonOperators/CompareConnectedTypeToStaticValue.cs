/*
 * Base for comparisons whose operand can be any connected type; SecondValue starts as null, so
 * until Initialize converts saved text the static value compares as null.
 */
using System.ComponentModel.Design;

namespace RaltaRix.Controls.ComparisonOperators
{
    /// <summary>
    /// Abstract class intended to be a base that compares different connected types
    /// (i.e. strings and ints) to a static value of the same type.
    /// </summary>
    public abstract class CompareConnectedTypeToStaticValue : CompareToStaticValue
    {
        /// <summary>
        /// initialize the object
        /// </summary>
        public CompareConnectedTypeToStaticValue()
        {
            SecondValue = null;
        }
    }
}
