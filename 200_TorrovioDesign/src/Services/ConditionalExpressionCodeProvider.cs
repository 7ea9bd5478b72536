/*
 * Turns a conditional expression built from numeric condition ids into code. It first swaps the
 * logical operator tokens, then replaces each id, optionally negated with '!', by the
 * CodeExpression of the condition that has that Id.
 */
using System;
using Torrovio.RaltaRix;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.Design.Models;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// Default implementation of the <see cref="IConditionalExpressionCodeProvider"/>
	/// </summary>
	[Service(typeof(IConditionalExpressionCodeProvider), ServiceType.Transient, SupportedContainers.Designer)]
	public class ConditionalExpressionCodeProvider : IConditionalExpressionCodeProvider
	{
		/// <summary>
		/// Matches either a '!' followed by optional whitespace and a digit run, which is captured
		/// in group 1, or a bare digit run.
		/// </summary>
		private const string PATTERN = @"!\s*(\d+)|\d+";
		/// <summary>
		/// Template for a negated condition; $1 is filled by plain string replacement, not as a
		/// regex substitution.
		/// </summary>
		private const string REPLACEMENT = @"(!($1))";

		/// <summary>Determine what the code expression for the conditional expression.</summary>
		/// <param name="expression">The conditional expression to escape. Don't use XML escaping. No string escaping 
		/// needed.
		/// </param>
		/// <param name="conditions">Conditions that will be referenced from the expression.</param>
		/// <returns>The properly escaped escaped expression; <c>null</c> if the <paramref name="conditions"/> collection
		/// contains no elements.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">Thrown when expression is <c>null</c> reference.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">Thrown when conditions is <c>null</c> reference.
		/// </exception>
		public string GetConvertedCode(string expression, IEnumerable<BaseQueryConditionModel> conditions)
		{
			// Blank or whitespace-only expressions are also rejected with ArgumentNullException.
			if (string.IsNullOrWhiteSpace(expression))
			{
				throw new ArgumentNullException("expression");
			}

			if (conditions == null)
			{
				throw new ArgumentNullException("conditions");
			}

			if (!conditions.Any())
			{
				return null;
			}

			// Operator tokens are swapped before the ids, one LogicalOperators pair at a time, so
			// each later pair works on the output of the earlier ones.
			expression = CompareOperatorConsts.LogicalOperators.Aggregate(expression, (current, pair) => current.Replace(pair.Key, pair.Value));
			
			expression = Regex.Replace(expression, PATTERN, (match) =>
			{
				int id = -1;
				bool not = false;
				if (match.Groups[1].Success)
				{
					// A digit run too large for an int fails to parse, and TryParse then sets id
					// to 0, so the lookup uses 0.
					int.TryParse(match.Groups[1].Value, out id);
					not = true;
				}
				else
				{
					int.TryParse(match.Value, out id);
				}

				// When several conditions share an Id, the first one wins.
				BaseQueryConditionModel conditionModel = conditions.FirstOrDefault(condition => condition.Id == id);

				if (conditionModel == null)
				{
					// Numbers that match no condition stay exactly as written.
					return match.Value;
				}

				if (!not)
				{
					return conditionModel.CodeExpression;
				}
				// Example: with condition Id 2 whose code is b, '!2' becomes '(!(b))' and a bare
				// '2' becomes 'b'; the returned text is inserted literally.
				return REPLACEMENT.Replace("$1", conditionModel.CodeExpression);
			});
			
			return expression;
		}
	}
}
