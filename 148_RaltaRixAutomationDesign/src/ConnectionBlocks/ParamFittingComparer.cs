/*
 * Orders ParamFitting objects by their parameter Position while always putting a parameter named
 * "Result" last.
 */
using System.Collections;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	///<summary>
	/// <see cref="ParamFitting" /> comparer that ensures fittings are order in accordance with their <see cref="IParamFitting" />s' Position property.
	///</summary>
	public class ParamFittingComparer : IComparer
	{
       /// <summary>
		/// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
		/// </summary>
		/// <param name="x">The first object to compare.</param>
		/// <param name="y">The second object to compare.</param>
		/// <returns>Less than zero: <paramref name="x" /> is less than <paramref name="y" />.Zero: <paramref name="x" /> equals <paramref name="y" />.Greater than zero <paramref name="x" /> is greater than <paramref name="y" />.</returns>
		public int Compare(object x, object y)
		{
			var f1 = (ParamFitting)x;
			var f2 = (ParamFitting)y;

			// Example: Result against a Position 0 parameter returns 1, so Result sorts after it;
			// two Results compare equal. Both arguments must be ParamFitting or the casts throw
			// InvalidCastException.
			if (f1.ParamInfo.Name == "Result") return f2.ParamInfo.Name == "Result" ? 0 : 1;
			if (f2.ParamInfo.Name == "Result") return -1;

			// Otherwise the lower Position comes first: Position 1 against 3 gives -1.
			if (f1.ParamInfo.Position == f2.ParamInfo.Position) return 0;
			if (f1.ParamInfo.Position > f2.ParamInfo.Position) return 1;

			return -1;
		}
	}
}
