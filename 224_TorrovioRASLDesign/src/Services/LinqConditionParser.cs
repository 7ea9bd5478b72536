/*
 * Turns a LINQ-style filter string into a ConditionCollection. Parse splits the text at top-level
 * && and || that sit outside string literals and parentheses. It then tries each fragment against
 * three shapes in turn: a string method call compared with true or false, a null check, and an
 * ordered comparison. Precompiled regular expressions do the matching, and lookup tables map the
 * captured method and operator text to CompareOperator values. Parsing is all or nothing: one
 * unrecognised fragment yields an empty collection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(ILinqConditionParser), ServiceType.ServiceProvider, SupportedContainers.Automation | SupportedContainers.Controls)]
    public class LinqConditionParser : ILinqConditionParser
    {
        /// <summary>
        /// Matches a parenthesised call with a quoted literal, such as (Name?.StartsWith("Ab") ==
        /// true); the groups are field, method, escaped literal and the true or false it is
        /// compared with.
        /// </summary>
        private static readonly Regex StringMethodQuotedPattern = new Regex(
            @"^\((.+?)\?\.(Equals|StartsWith|EndsWith|Contains)\(""(.*?(?:\\.[^""]*?)*?)""\)\s*==\s*(true|false)\)$",
            RegexOptions.Compiled);

        /// <summary>
        /// Same shape as the quoted form, but the argument must be a bare identifier, which is
        /// later checked against the declared parameter names.
        /// </summary>
        private static readonly Regex StringMethodUnquotedPattern = new Regex(
            @"^\((.+?)\?\.(Equals|StartsWith|EndsWith|Contains)\(([A-Za-z_]\w*)\)\s*==\s*(true|false)\)$",
            RegexOptions.Compiled);

        private static readonly Regex NullCheckPattern = new Regex(
            @"^(.+?)\s*(==|!=)\s*null$",
            RegexOptions.Compiled);

        /// <summary>
        /// The alternation lists two-character operators first, so in Age &gt;= 18 the operator
        /// group captures &gt;= and the value group captures 18, not &gt; and = 18.
        /// </summary>
        private static readonly Regex NumericComparePattern = new Regex(
            @"^(.+?)\s*(>=|<=|>|<)\s*(.+)$",
            RegexOptions.Compiled);

        /// <summary>
        /// Keyed by the captured method name and the literal true or false. Every pair the
        /// string-method patterns can capture is present, so the lookup succeeds for any match, and
        /// comparing with false selects the negated operator.
        /// </summary>
        private static readonly Dictionary<(string LinqMethod, string NegationState), CompareOperator> StringMethodOperatorMap =
            new Dictionary<(string, string), CompareOperator>
            {
                { ("Equals", "true"), CompareOperator.IsEqualTo },
                { ("Equals", "false"), CompareOperator.IsNotEqualTo },
                { ("StartsWith", "true"), CompareOperator.StartsWith },
                { ("StartsWith", "false"), CompareOperator.DoesNotStartWith },
                { ("EndsWith", "true"), CompareOperator.EndsWith },
                { ("EndsWith", "false"), CompareOperator.DoesNotEndWith },
                { ("Contains", "true"), CompareOperator.Contains },
                { ("Contains", "false"), CompareOperator.DoesNotContain },
            };

        private static readonly Dictionary<string, CompareOperator> NumericOperatorMap =
            new Dictionary<string, CompareOperator>
            {
                { ">", CompareOperator.GreaterThan },
                { ">=", CompareOperator.GreaterThanOrEquals },
                { "<", CompareOperator.LessThan },
                { "<=", CompareOperator.LessThanOrEquals },
            };

        /// <summary>
        /// Example: (Name?.StartsWith("Ab") == true) &amp;&amp; Age &gt;= 18 splits into two
        /// fragments. They give a StartsWith condition on Name with value Ab as Id 1, and a
        /// GreaterThanOrEquals condition on Age with value 18 as Id 2.
        /// </summary>
        public ConditionCollection Parse(string queryString, ParameterCollection parameters)
        {
            var conditions = new ConditionCollection();
            // A null, empty or whitespace query yields an empty collection, the same result a
            // failed parse gives.
            if (string.IsNullOrWhiteSpace(queryString))
                return conditions;

            var parameterNames = BuildParameterNameSet(parameters);
            var fragments = SplitOnLogicalOperators(queryString);

            // Ids start at 1 and advance only for kept conditions, so a blank fragment such as the
            // gap in a && && b leaves no hole in the numbering.
            int conditionId = 1;
            foreach (var fragment in fragments)
            {
                var trimmed = fragment.Trim();
                if (string.IsNullOrWhiteSpace(trimmed))
                    continue;

                var condition = TryParseCondition(trimmed, parameterNames);
                if (condition == null)
                {
                    // Atomicity: return empty collection
                    return new ConditionCollection();
                }

                condition.Id = conditionId++;
                conditions.Add(condition);
            }

            return conditions;
        }

        /// <summary>
        /// A null collection gives an empty set, so every unquoted identifier is then rejected.
        /// Blank names are skipped, duplicates collapse, and lookups use the default case-sensitive
        /// comparison.
        /// </summary>
        private static HashSet<string> BuildParameterNameSet(ParameterCollection parameters)
        {
            var names = new HashSet<string>();
            if (parameters == null)
                return names;

            foreach (Parameter param in parameters.Cast<Parameter>())
            {
                if (!string.IsNullOrWhiteSpace(param.Name))
                    names.Add(param.Name);
            }

            return names;
        }

        /// <summary>
        /// Splits the query string into fragments at logical operator (&&, ||) positions
        /// that are outside of string literals and outside of parentheses.
        /// </summary>
        private static List<string> SplitOnLogicalOperators(string query)
        {
            var fragments = new List<string>();
            int depth = 0;
            bool inString = false;
            int start = 0;

            for (int i = 0; i < query.Length; i++)
            {
                var c = query[i];

                // Inside a literal, a backslash skips the character after it, so an escaped quote
                // does not end the string and operators inside literals are never split on.
                if (inString)
                {
                    if (c == '\\' && i + 1 < query.Length)
                    {
                        i++; // skip escaped character
                        continue;
                    }
                    if (c == '"')
                        inString = false;
                    continue;
                }

                if (c == '"')
                {
                    inString = true;
                    continue;
                }

                if (c == '(')
                {
                    depth++;
                    continue;
                }

                if (c == ')')
                {
                    depth--;
                    continue;
                }

                // At depth 0, check for logical operators
                if (depth <= 0 && i + 1 < query.Length)
                {
                    if ((c == '&' && query[i + 1] == '&') || (c == '|' && query[i + 1] == '|'))
                    {
                        // The operator itself is dropped, so && and || are handled alike and the
                        // fragments keep no record of which one joined them.
                        fragments.Add(query.Substring(start, i - start));
                        i++; // skip the second char of the operator
                        start = i + 1;
                        continue;
                    }
                }
            }

            // Add the last fragment
            fragments.Add(query.Substring(start));
            return fragments;
        }

        /// <summary>
        /// Attempts to parse a single condition fragment. Returns null if unparseable.
        /// </summary>
        private static Condition TryParseCondition(string fragment, HashSet<string> parameterNames)
        {
            // Each helper returns null when its pattern does not match, so the null-coalescing
            // chain takes the first shape that fits, in this order.
            return TryParseStringMethodCondition(fragment, parameterNames)
                ?? TryParseNullCheckCondition(fragment)
                ?? TryParseNumericCondition(fragment);
        }

        private static Condition TryParseStringMethodCondition(string fragment, HashSet<string> parameterNames)
        {
            // Quoted literal: (Field?.Method("value") == bool)
            var match = StringMethodQuotedPattern.Match(fragment);
            if (match.Success)
            {
                var field = match.Groups[1].Value.Trim();
                var method = match.Groups[2].Value;
                var escapedValue = match.Groups[3].Value;
                var negationState = match.Groups[4].Value;

                var key = (method, negationState);
                if (!StringMethodOperatorMap.TryGetValue(key, out var op))
                    return null;

                var condition = new Condition();
                condition.Field = NormalizeFieldName(field);
                condition.Relationship = op;
                condition.ExpectedValue = UnescapeValue(escapedValue);
                condition.IsParameter = false;
                return condition;
            }

            // Unquoted value: Field?.Method(paramName) == bool
            match = StringMethodUnquotedPattern.Match(fragment);
            if (match.Success)
            {
                var field = match.Groups[1].Value.Trim();
                var method = match.Groups[2].Value;
                var identifier = match.Groups[3].Value;
                var negationState = match.Groups[4].Value;

                var key = (method, negationState);
                if (!StringMethodOperatorMap.TryGetValue(key, out var op))
                    return null;

                // Unquoted identifier must match a declared parameter
                if (!parameterNames.Contains(identifier))
                    return null;

                var condition = new Condition();
                condition.Field = NormalizeFieldName(field);
                condition.Relationship = op;
                // The parameter name itself is stored as the expected value, and IsParameter
                // distinguishes it from a literal value.
                condition.ExpectedValue = identifier;
                condition.IsParameter = true;
                return condition;
            }

            return null;
        }

        private static Condition TryParseNullCheckCondition(string fragment)
        {
            var match = NullCheckPattern.Match(fragment);
            if (!match.Success)
                return null;

            var field = match.Groups[1].Value.Trim();
            var op = match.Groups[2].Value;

            var condition = new Condition();
            condition.Field = NormalizeFieldName(field);
            // Null checks carry no expected value; for example, Data?.State != null becomes field
            // Data.State with IsNotNull.
            condition.Relationship = op == "==" ? CompareOperator.IsNull : CompareOperator.IsNotNull;
            // No value, no IsParameter needed
            return condition;
        }

        private static Condition TryParseNumericCondition(string fragment)
        {
            var match = NumericComparePattern.Match(fragment);
            if (!match.Success)
                return null;

            var field = match.Groups[1].Value.Trim();
            var linqOp = match.Groups[2].Value;
            var rawValue = match.Groups[3].Value.Trim();

            if (!NumericOperatorMap.TryGetValue(linqOp, out var compareOp))
                return null;

            var condition = new Condition();
            condition.Field = NormalizeFieldName(field);
            condition.Relationship = compareOp;
            // The value is stored as unconverted text, so Count < MaxItems keeps MaxItems as a
            // string; IsParameter is left at its default.
            condition.ExpectedValue = rawValue;
            return condition;
        }

        /// <summary>
        /// Normalizes a LINQ field path for Condition.Field.
        /// Converts ?. to . for nested access (e.g., "Data?.Username" -> "Data.Username").
        /// Strips trailing ? for the final segment (e.g., "Data.State?" -> "Data.State").
        /// </summary>
        private static string NormalizeFieldName(string field)
        {
            // Replace ?. with . for nested paths
            var normalized = field.Replace("?.", ".");
            // Remove any remaining trailing ?
            normalized = normalized.Replace("?", "");
            return normalized;
        }

        /// <summary>
        /// Unescapes common escape sequences in LINQ string literals back to their runtime values.
        /// </summary>
        private static string UnescapeValue(string value)
        {
            // Null, empty and whitespace-only values are returned unchanged.
            if (string.IsNullOrWhiteSpace(value))
                return value;

            // Escaped quotes become plain quotes, then doubled backslashes become single ones; for
            // example, a backslash-quote pair in a\"b yields a"b.
            return value
                .Replace("\\\"", "\"")
                .Replace("\\\\", "\\");
        }
    }
}
