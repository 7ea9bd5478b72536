/*
 * Validates and evaluates boolean rule expressions written over integer condition ids, combined
 * with AND, OR, NOT and parentheses. Validation first requires every supplied id to appear in the
 * text, then matches the whole text against a regex built from those ids. Evaluate validates,
 * replaces each id in the text with its boolean result, and passes the new string to the boolean
 * expression executor. Parse errors and all other exceptions are turned into a false result with a
 * message instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// <see cref="IExpressionEvaluationService"/> implementation.
	/// </summary>
	[Service(typeof(IExpressionEvaluationService))]
	public class ExpressionEvaluationService : IExpressionEvaluationService
	{
		private readonly IBooleanExpressionExecutor mBooleanExpressionExecutor;

		// Constant messages
		private const string INVALID_EXPRESSION_MESSAGE = "Invalid expression. {0}";
		/// <summary>
		/// Filled with the comma-separated missing ids, for example "Condition(s) 3 not used.".
		/// </summary>
		private const string CONDITIONS_NOT_USED_MESSAGE = "Condition(s) {0} not used.";
		private const string PARSE_EXCEPTION_MESSAGE = "An error occurred while executing the expression '{0}'. Exception: '{1}'.";
		private const string EXCEPTION_MESSAGE = "An unknown error occurred while executing the expression '{0}'. Exception: '{1}'.";

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionEvaluationService"/> class.
		/// </summary>
		/// <param name="booleanExpressionExecutor">An instance of <see cref="IBooleanExpressionExecutor"/>.</param>
		public ExpressionEvaluationService(IBooleanExpressionExecutor booleanExpressionExecutor)
		{
			mBooleanExpressionExecutor = booleanExpressionExecutor;
		}

		/// <summary>
		/// Determines whether the provided expression is valid.
		/// </summary>
		/// <param name="conditions">Conditional rule operation key list contained into the expression.</param>
		/// <param name="expression">The expression.</param>
		/// <param name="message">The message which promote any invalid details.</param>
		/// <returns>
		///   <see langword="true"/> if the provided expression is valid; otherwise, <see langword="false"/>.
		/// </returns>
		public bool IsExpressionValid(IEnumerable<int> conditions, string expression, out string message)
		{
			//Check if conditions are used in the expression
			if (!IsConditionsMatched(conditions, expression, out message))
			{
				// This wraps the detail as, for example, "Invalid expression. Condition(s) 3 not
				// used.".
				message = String.Format(INVALID_EXPRESSION_MESSAGE, message);
				return false;
			}

			//Checks if the Pattern is valid
			if (!IsPatternMatched(conditions, expression, out message))
			{
				// When the regex simply fails, match.Value is empty, so only the prefix remains
				// unless an exception text was set.
				message = String.Format(INVALID_EXPRESSION_MESSAGE, message);
				return false;
			}

			// On success, message holds the full matched expression text.
			return true;
		}

		/// <summary>
		/// Determines whether the rule evaluation between conditional values.
		/// </summary>
		/// <param name="conditions">The conditions list.</param>
		/// <param name="expression">The expression to evaluate.</param>
		/// <param name="message">The message which promote any invalid details.</param>
		/// <returns>
		///   <see langword="true"/> if the rule evaluation between conditional values; otherwise, <see langword="false"/>.
		/// </returns>
		public bool Evaluate(IDictionary<int, bool> conditions, string expression, out string message)
		{
			try
			{
				// The detail message from validation is replaced with the expression itself. A
				// null conditions dictionary throws here and ends in the generic catch.
				if (!IsExpressionValid(conditions.Select(val => val.Key), expression, out message))
				{
					message = String.Format(INVALID_EXPRESSION_MESSAGE, expression);
					return false;
				}

				// Ids are replaced as text before evaluation, so the executor sees only True/False
				// literals and operators.
				var updatedString = ReplaceValidationKeysWithResults(conditions, expression);
				return mBooleanExpressionExecutor.Evaluate(updatedString, out message);
			}
			catch (System.Linq.Dynamic.Core.Exceptions.ParseException ex)
			{
				// Caught before the general handler so parse failures get their own message.
				message = String.Format(PARSE_EXCEPTION_MESSAGE, expression, ex.Message);
				return false;
			}
			catch (Exception ex)
			{
				message = String.Format(EXCEPTION_MESSAGE, expression, ex.Message);
				return false;
			}
		}

		/// ------------------------------------------------------------------
		/// <summary>
		/// Checks for Valid Pattern
		/// </summary>
		///
		/// <param name="operatorIds">CRE operatorID List</param>
		/// <param name="expression">Expression whose pattern should be checked</param>
		/// <param name="message">Returns a message if the pattern is not valid</param>
		///
		/// <returns>true or false value</returns>
		///                    
		/// ------------------------------------------------------------------
		private bool IsPatternMatched(IEnumerable<int> operatorIds,
			string expression, out string message)
		{
			try
			{
				// The ids become a regex alternation, for example "1|17" for ids 1 and 17.
				var ids = string.Join("|", operatorIds);
				// (?x) lets the pattern span lines because unescaped whitespace is ignored. Each
				// "(" pushes an open capture and each ")" pops one; popping with none left fails,
				// and (?(open)(?!)) fails if any remain. So "NOT (1 OR 17) AND 2" with ids 1, 2
				// and 17 matches, while "(1 AND 2" and "1) OR 2" do not.
				var pattern = $@"(?x)^\s* (?:NOT)*\s*
								(?: (?<open> \( ) \s* )*
								(?:NOT)*\s* 
								(?: (?<open> \( ) \s* )*
									(?:NOT)*\s* 
									(?:{ids})\s* 
								(?: (?<-open> \) ) \s* )*
								(?:\s*(?:AND|OR)\s*
								(?:NOT)*\s* 
								(?: (?<open> \( ) \s* )*
									(?:NOT)*\s* 
									(?:{ids})\s* 
								(?: (?<-open> \) ) \s* )*
							(?: (?<-open> \) ) \s* )*
						)*
						(?(open)(?!))\z";

				// Anchored with ^ and \z, so success means the entire expression fits the pattern.
				Match match = Regex.Match(expression, pattern);
				message = match.Value;
				return match.Success;
			}
			catch (Exception ex)
			{
				// Any exception from building or running the regex becomes a false result with
				// this message.
				message = "Exception on validating expression. Exception: " + ex.Message;
				return false;
			}
		}

		/// ------------------------------------------------------------------
		/// <summary>
		/// Checks whether all conditions are used in the expression
		/// </summary>
		///
		/// <param name="conditions">CRE operatorID List</param>
		/// <param name="expression">Expression whose conditions should be checked</param>
		/// <param name="message">Returns a message if a condition is not used</param>
		///
		/// <returns>true or false value</returns>
		///                    
		/// ------------------------------------------------------------------
		private bool IsConditionsMatched(IEnumerable<int> conditions, string expression, out string message)
		{
			message = String.Empty;

			//Get all the conditional operators from the expression.
			var matches = Regex.Matches(expression, @"\d+");

			// Every digit run in the expression counts as an id, with duplicates removed; "1 AND
			// 17 OR 1" gives "1" and "17".
			var matchedIDs = matches.Cast<Match>().Select(match => match.Value).Distinct().ToList();

			// This only checks that no supplied condition is missing. Numbers that are not
			// conditions are left for the pattern check to reject. An empty conditions list always
			// passes here.
			if (conditions.All(c => matchedIDs.Contains(Convert.ToString(c))))
				return true;

			// Lists the ids that do not appear in the text; conditions 1, 2 and 3 with "1 AND 2"
			// give "Condition(s) 3 not used.".
			message = String.Format(CONDITIONS_NOT_USED_MESSAGE, String.Join(",", conditions.Where(op => !matchedIDs.Contains(op.ToString(), StringComparer.OrdinalIgnoreCase))));

			return false;
		}

		/// ------------------------------------------------------------------
		/// <summary>
		/// Replace validation keys with corresponding results 
		/// </summary>
		///
		/// <param name="validations">Validations</param>
		/// <param name="expression">Expression which contain validation keys</param>
		///
		/// <returns>string value</returns>
		///                    
		/// ------------------------------------------------------------------
		private string ReplaceValidationKeysWithResults(IDictionary<int, bool> validations, string expression)
		{
			string updatedString = expression;

			// Need to replace the large key combinations before the low ones
			// otherwise the "1" and "17" would end up as "true" and "true7"
			validations.OrderByDescending(val => val.Key).ToList().ForEach(
				validation =>
				{
					// With {1: true, 17: false}, "1 AND 17" first becomes "1 AND False" and then
					// "True AND False". The inserted True/False text contains no digits, so later
					// replacements never touch it.
					updatedString = updatedString.Replace(validation.Key.ToString(), validation.Value.ToString());
				});

			return updatedString;
		}
	}
}
