using System.ComponentModel;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Thrown when no row of a grid control matches the search expression.
	/// </summary>
	public class ExpressionMatchNotFoundException : BaseApplicationException
	{
		public ExpressionMatchNotFoundException(IComponent control, string expression)
			: base(string.Format("No row of {0} matches the expression: {1}", control?.Site?.Name ?? control?.GetType().Name, expression))
		{
			Expression = expression;
		}

		/// <summary>The expression that matched no row.</summary>
		public string Expression { get; }
	}
}
