/*
 * Validates and evaluates boolean formulas over numbered conditions, such as "1 AND (NOT 2 OR 3)".
 * Validation first requires every supplied condition ID to appear in the text. It then matches the
 * whole text against a regex grammar of IDs, NOT, AND, OR and balanced parentheses. Evaluate runs
 * that validation, swaps each ID for its True/False result and passes the string to the injected
 * IBooleanExpressionExecutor. Exceptions become false plus a formatted message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Dynamic.Core.Exceptions;
using System.Text.RegularExpressions;
using Torrovio.RaltaRix;
using Torrovio.Design.Services;

namespace Torrovio.Testing.Services
{
    [Service(typeof(IExpresssionEvaluationService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class ExpresssionEvaluationService : IExpresssionEvaluationService
    {
        private readonly IBooleanExpressionExecutor mBooleanExpressionExecutor;

        private const string INVALID_EXPRESSION_MESSAGE = "Invalid expression. {0}";
        private const string CONDITIONS_NOT_USED_MESSAGE = "Condition(s) {0} not used.";

        private const string PARSE_EXCEPTION_MESSAGE =
            "Error occured while executing an expression '{0}'. Exception: '{1}'.";

        private const string EXCEPTION_MESSAGE = "Unknow error occured while executing an expression '{0}'. Exception: '{1}'.";

        public ExpresssionEvaluationService(IBooleanExpressionExecutor booleanExpressionExecutor)
        {
            mBooleanExpressionExecutor = booleanExpressionExecutor;
        }

        public bool IsExpressionValid(IEnumerable<int> conditions, string expression,
            out string message)
        {
            // Both checks write the same out message, and each failure wraps the helper's text,
            // e.g. "Invalid expression. Condition(s) 2 not used."
            if (!IsConditionsMatched(conditions,expression, out message))
            {
                message = string.Format(INVALID_EXPRESSION_MESSAGE, message);
                return false;
            }

            if (!IsPatternMatched(conditions, expression, out message))
            {
                message = string.Format(INVALID_EXPRESSION_MESSAGE, message);
                return false;
            }

            // On success, message holds the regex's matched text, which is the whole expression
            // because the pattern is anchored at both ends.
            return true;
        }

        public bool Evaluate(IDictionary<int, bool> conditions, string expression, out string message)
        { 
            try
            {
                if (!IsExpressionValid(conditions.Select(val => val.Key), expression, out message))
                {
                    // The helper's detail is dropped here, so callers see "Invalid expression. "
                    // followed by the expression itself.
                    message = string.Format(INVALID_EXPRESSION_MESSAGE, expression);
                    return false;
                }

                var updatedExpression = ReplaceValidationKeysWithResults(conditions, expression);

                return mBooleanExpressionExecutor.Evaluate(updatedExpression, out message);
            }
            catch (ParseException e)
            {
                message = string.Format(PARSE_EXCEPTION_MESSAGE, expression, e.Message);
                return false;
            }
            catch (Exception e)
            {
                message = string.Format(EXCEPTION_MESSAGE, expression, e.Message);
                return false;
            }
        }

        private bool IsPatternMatched(IEnumerable<int> operatorIds, string expression, out string message)
        {
            try
            {
                // IDs become a regex alternation, e.g. conditions 1, 2 and 12 give "1|2|12".
                var pattern = string.Join("|", operatorIds);
                // Balancing groups track parentheses: "(" pushes an open capture, and ")" pops
                // one, failing if none remain. The final conditional fails if any capture is left,
                // so "(1 AND 2" is rejected. Operators must be uppercase, and operands must be
                // listed IDs.
                var regexPattern = @"(?x)^\s* (?:NOT)*\s*
									(?: (?<open> \( ) \s* )*
									(?:NOT)*\s* 
									(?: (?<open> \( ) \s* )*
									(?:NOT)*\s* 
									(?:" + pattern + @")\s* 
									(?: (?<-open> \) ) \s* )*
									(?:\s*(?:AND|OR)\s*
									(?:NOT)*\s* 
									(?: (?<open> \( ) \s* )*
									(?:NOT)*\s* 
									(?:" + pattern + @")\s* 
									(?: (?<-open> \) ) \s* )*
									(?: (?<-open> \) ) \s* )*
									)*
									(?(open)(?!))\z";

                var regexObj = Regex.Match(expression, regexPattern);
                message = regexObj.Value;
                return regexObj.Success;
            }
            catch (Exception exception)
            {
                message = "Exception on validating expression. Exception: "+exception.Message;
                return false;
            }
        }

        private bool IsConditionsMatched(IEnumerable<int> conditions, string expression, out string message)
        {
            message = string.Empty;
            // Every run of digits counts as a referenced ID. Numbers that are not in conditions
            // pass here but fail the pattern check.
            var matches = Regex.Matches(expression, @"\d+");
            var matchedIDs = matches.Cast<Match>().Select(match => match.Value).Distinct().ToList();
            // Example: conditions {1, 2} with "1 AND 3" leave 2 unmatched, which gives
            // "Condition(s) 2 not used." An empty condition list always passes.
            if (conditions.All(c => matchedIDs.Contains(Convert.ToString(c))))
            {
                return true;
            }

            message = string.Format(CONDITIONS_NOT_USED_MESSAGE,
                string.Join(",", conditions.Where(op => !matchedIDs.Contains(op.ToString(), StringComparer.OrdinalIgnoreCase))));
            return false;
        }

        private string ReplaceValidationKeysWithResults(IDictionary<int, bool> validations, string expression)
        {
            var updatedString = expression;
            // Descending key order replaces 12 before 1. In ascending order, "12" would become
            // "True2" when condition 1 is True. The inserted "True"/"False" text holds no digits,
            // so later replacements leave it untouched.
            validations.OrderByDescending(val=>val.Key).ToList().ForEach(validation=>updatedString=updatedString.Replace(validation.Key.ToString(), validation.Value.ToString()));
            return updatedString;
        }
    }
}
