/*
 * Decides whether a piece of text satisfies a rule under one of several match modes. The modes are
 * plain equality, contains, starts with, ends with, a '*' wildcard form and full regular
 * expressions, and each has a negated twin. IsMatch normalises its inputs by optional trimming,
 * turning null text into empty text and rejecting a blank rule, then hands off to one private
 * helper per mode. The culture-based helpers use the supplied CultureInfo, while the wildcard and
 * regex helpers build Regex patterns and ignore it. CompileRegex and CompileWildcard expose the
 * same pattern building to callers that want a reusable Regex. The shared throwException flag
 * decides whether a bad rule surfaces as an exception or as a quiet false or null.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Provides a set of helper methods used when comparing text for matches.
    /// </summary>
    public static class TextMatchHelper
    {
        /// <summary>
        /// Determines if the specified text matches the specified rule when compared using the specified match mode.
        /// </summary>
        /// <param name="mode">The mode used to determine if the text is a match</param>
        /// <param name="text">The text value to test for a match</param>
        /// <param name="rule">The match rule to test against</param>
        /// <param name="ignoreCase"><see langword="true"/> if the case is to be ignored; <see langword="false"/> if the case is to be considered when comparing the value</param>
        /// <param name="info">The culture information to use when comparing the text</param>
        /// <param name="throwException"><see langword="true"/> if an exception is to be thrown while evaluating a condition; <see langword="false"/> if not.</param>
        /// <returns><see langword="true"/> if the text is a match according to the specified rule; <see langword="false"/> otherwise.</returns>
        public static bool IsMatch(TextMatchMode mode, string text, string rule, bool ignoreCase, CultureInfo info, bool throwException)
        {
            // Defaults trimSpaces to true, so both the text and the rule lose leading and trailing
            // whitespace before they are compared.
            return IsMatch(mode, text, rule, ignoreCase, info, throwException, true);
        }
        /// <summary>
        /// Determines if the specified text matches the specified rule when compared using the specified match mode.
        /// </summary>
        /// <param name="mode">The mode used to determine if the text is a match</param>
        /// <param name="text">The text value to test for a match</param>
        /// <param name="rule">The match rule to test against</param>
        /// <param name="ignoreCase"><see langword="true"/> if the case is to be ignored; <see langword="false"/> if the case is to be considered when comparing the value</param>
        /// <param name="info">The culture information to use when comparing the text</param>
        /// <param name="throwException"><see langword="true"/> if an exception is to be thrown while evaluating a condition; <see langword="false"/> if not.</param>
        /// <param name="trimSpaces"><see langword="true"/> if the text being compared and the regular expression should be trimmed of line feeds, carriage returns, spaces and tabs; <see langword="false"/> if not. </param>
        /// <returns><see langword="true"/> if the text is a match according to the specified rule; <see langword="false"/> otherwise.</returns>
        public static bool IsMatch(TextMatchMode mode, string text, string rule, bool ignoreCase, CultureInfo info, bool throwException, bool trimSpaces)
        {
            // Trim the values
            if (rule != null && trimSpaces)
            {
                // Trimming runs before the emptiness check, so with trimSpaces true a rule of only
                // spaces, tabs or line breaks counts as empty; with trimSpaces false such a rule
                // is kept and compared as it is.
                rule = rule.Trim();
            }

            // Do some verification on the values before continuing
            if (string.IsNullOrEmpty(rule)) return false;
            // A null or empty rule has already returned false for every mode, including the
            // negated ones, so IsNotSimple with an empty rule gives false rather than true. Null
            // text becomes an empty string so the helpers never receive null, and only non-null
            // text is trimmed.
            if (text == null) text = "";
            else if (trimSpaces) text = text.Trim();

            // Handle the comparison
            switch (mode)
            {
                // Whole-string equality through a culture-aware compare; for example, text "abc"
                // and rule "ABC" match only when ignoreCase is true.
                case TextMatchMode.Simple:
                    return IsTextMatch(text, rule, ignoreCase, info);
                // Example: text "  Hello World " with rule "world" and ignoreCase true is trimmed
                // to "Hello World", upper-cased to "HELLO WORLD", and contains "WORLD", so the
                // result is true.
                case TextMatchMode.Contains:
                    return IsContainsMatch(text, rule, ignoreCase, info);
                case TextMatchMode.EndsWith:
                    return IsEndsWithMatch(text, rule, ignoreCase, info);
                case TextMatchMode.StartsWith:
                    return IsStartsWithMatch(text, rule, ignoreCase, info);
                // The rule is treated as a whitespace-separated word in which '*' stands for any
                // run of non-whitespace characters; the CultureInfo is not used on this path.
                case TextMatchMode.Wildcard:
                    return IsWildcardMatch(text, rule, ignoreCase, throwException);
                // The rule is used as a raw regex pattern and is trimmed only when trimSpaces is
                // true.
                case TextMatchMode.Regex:
                    return IsRegexMatch(text, rule, ignoreCase, throwException);
                // Each negated mode inverts its positive helper, so any case where a helper
                // returns false instead of throwing gives true here; an invalid regex with
                // throwException false makes IsNotRegex true.
                case TextMatchMode.IsNotSimple:
                    return !IsTextMatch(text, rule, ignoreCase, info);
                case TextMatchMode.DoesNotContain:
                    return !IsContainsMatch(text, rule, ignoreCase, info);
                case TextMatchMode.DoesNotEndWith:
                    return !IsEndsWithMatch(text, rule, ignoreCase, info);
                case TextMatchMode.DoesNotStartWith:
                    return !IsStartsWithMatch(text, rule, ignoreCase, info);
                case TextMatchMode.IsNotWildcard:
                    return !IsWildcardMatch(text, rule, ignoreCase, throwException);
                case TextMatchMode.IsNotRegex:
                    return !IsRegexMatch(text, rule, ignoreCase, throwException);
                // Any mode value not listed above, including an undefined value cast to
                // TextMatchMode, gives false.
                default:
                    return false;
            }
        }
        /// <summary>
        /// Compiles a regex for a given regex text rule.
        /// </summary>
        /// <param name="rule">The regex rule to compile</param>
        /// <param name="ignoreCase"><see langword="true"/> if case is to be ignored when evaluating the rule; <see langword="false"/> if not.</param>
        /// <param name="throwException"><see langword="true"/> if an exception is to be thrown if the rule cannot be compiled; <see langword="false"/> if it is to be ignored.</param>
        /// <returns>The instance of <see cref="Regex"/> compiled for the specified rule; otherwise; <see langword="null"/> if an error occurred.</returns>
        public static Regex CompileRegex(string rule, bool ignoreCase, bool throwException)
        {
            // Change how null vs empty string values are handled
            rule = rule == null ? "" : rule.Trim();

            // Check to see if the rule is an empty string
            if (rule == "")
            {
                // The rule was trimmed unconditionally just above, unlike IsMatch with trimSpaces
                // false, so null and whitespace-only rules both end up here.
                if (throwException)
                {
                    throw new ArgumentNullException("rule");
                }
                else
                {
                    return null;
                }
            }
            else
            {
                try
                {
                    // The Regex constructor parses the pattern at this point, so a malformed
                    // pattern such as "a(b" fails here with an ArgumentException rather than at
                    // match time.
                    return new Regex(rule, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                }
                catch (Exception)
                {
                    // A bare throw rethrows the original exception with its stack trace; otherwise
                    // the failure becomes a null result that the caller must check before use.
                    if (throwException) throw;
                    return null;
                }
            }
        }
        /// <summary>
        /// Compiles a regex for a given wildcard text rule.
        /// </summary>
        /// <param name="rule">The wildcard rule to compile</param>
        /// <param name="throwException"><see langword="true"/> if an exception is to be thrown if the rule cannot be compiled; <see langword="false"/> if it is to be ignored.</param>
        /// <returns>The instance of <see cref="Regex"/> compiled for the specified rule; otherwise; <see langword="null"/> if an error occurred.</returns>
        /// <param name="ignoreCase"><see langword="true"/> if case is to be ignored when evaluating the rule; <see langword="false"/> if not.</param>
        /// <remarks>Wildcard rules use the '*' to indicate that text <b>should</b> be there but can be anything.
        /// If a '*' character is specified and nothing additional is provided, empty text will match. Wildcards are used to indicate it does not matter
        /// what text is provided after the wildcard.</remarks>
        public static Regex CompileWildcard(string rule, bool ignoreCase, bool throwException)
        {
            // Create the regex rule
            string pattern = CreateWildcardPattern(rule, throwException);

            // Handle null pattern
            if (pattern != null)
            {
                // Now create the regex object
                try
                {
                    // The pattern comes from CreateWildcardPattern, so all regex syntax in it
                    // comes from the fixed templates or from the '*' rewrite, and the rest of the
                    // rule is escaped literal text.
                    return new Regex(pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                }
                catch (Exception)
                {
                    if (throwException) throw;
                    return null;
                }
            }
            else
            {
                // Unable to create the regex because of a problem in the rule.
                return null;
            }
        }
        /// <summary>
        /// Creates a wildcard regex pattern
        /// </summary>
        private static string CreateWildcardPattern(string rule, bool throwException)
        {
            // Make sure the rule is a valid object
            rule = rule == null ? "" : rule.Trim();
            // A null rule and a whitespace-only rule are handled alike, because both are reduced
            // to "" before this check.
            if (rule == "")
            {
                if (throwException)
                {
                    throw new ArgumentNullException("rule");
                }
                else
                {
                    // Null tells both callers to report no Regex or no match instead of throwing.
                    return null;
                }
            }

            // Use \s+ for any whitespace so \n and \t is also represented as space
            string pattern = @"(^{0}\s+)|(\s+{0}$)|(^{0}$)|(\s+{0}\s+)";

            // QC 8503 Check to see if this is whitespace as well. Surround with single quotes and it works
            if (rule != "'" && rule.StartsWith("'") && rule.EndsWith("'"))
            {
                // You are looking for whitespace only
                pattern = @"^\s*{0}\s*$";
                // Trim('\'') strips every leading and trailing quote, not just one. The rule "'a
                // b'" becomes "a b", and with this template the whole text must equal it apart
                // from surrounding whitespace. The rule "''" becomes empty and matches only empty
                // or whitespace-only text.
                rule = rule.Trim('\'');
            }

            // If there are single quote marks in the middle then it is an invalid rule
            if (rule.Contains("'"))
            {
                // A lone "'" skips the quoted branch and is rejected here, as is any quote left
                // inside after the outer ones are stripped, such as in "a'b".
                if (throwException) throw new ArgumentException("Whitespace pattern can only contain single quotation " +
                    "marks at the beginning and end of the string.");
                else return null;
            }

            // Escape the rule (so things like D:\ aren't messed up
            rule = Regex.Escape(rule);
            // Regex.Escape turns '*' into "\*", which this replace turns into \S*. For the rule
            // "abc*" the result is abc\S*, and the default template requires that token to stand
            // between whitespace or the ends of the text. So "x abcdef y" matches, but "xabcdef"
            // does not.
            rule = rule.Replace(@"\*", @"\S*");

            // Return the rule
            return string.Format(pattern, rule);
        }
        /// <summary>
        /// Uses the contains text approach to see if the specified text is a match given the rule.
        /// </summary>
        private static bool IsContainsMatch(string text, string rule, bool ignoreCase, CultureInfo info)
        {
            // With ignoreCase, both sides are upper-cased with the given culture and then compared
            // by this Contains overload, which takes no culture or case option of its own.
            if (ignoreCase)
            {
                text = text.ToUpper(info);
                rule = rule.ToUpper(info);
            }
            return text.Contains(rule);
        }
        /// <summary>
        /// Uses the starts with text approach to see if the specified text is a match given the rule.
        /// </summary>
        private static bool IsStartsWithMatch(string text, string rule, bool ignoreCase, CultureInfo info)
        {
            // The culture-aware overload applies info and ignoreCase directly, so no upper-casing
            // is needed here, unlike the contains helper.
            return text.StartsWith(rule, ignoreCase, info);
        }
        /// <summary>
        /// Uses the ends with text approach to see if the specified text is a match given the rule.
        /// </summary>
        private static bool IsEndsWithMatch(string text, string rule, bool ignoreCase, CultureInfo info)
        {
            return text.EndsWith(rule, ignoreCase, info);
        }
        /// <summary>
        /// Uses the regular text approach to see if the specified text is a match given the rule.
        /// </summary>
        private static bool IsTextMatch(string text, string rule, bool ignoreCase, CultureInfo info)
        {
            // Compare returns 0 only when the two strings sort as equal under info, so the match
            // covers the whole string rather than a part of it.
            return (string.Compare(text, rule, ignoreCase, info) == 0);
        }
        /// <summary>
        /// Uses the regular expression approach to see if the specified text is a match given the rule.
        /// </summary>
        private static bool IsRegexMatch(string text, string rule, bool ignoreCase, bool throwException)
        {
            try
            {
                // The rule is used unchanged as a pattern and is not anchored, so the rule "ab"
                // matches the text "xaby" unless the rule itself adds ^ or $; the pattern is
                // parsed again on every call.
                return Regex.IsMatch(text, rule, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            }
            catch (Exception)
            {
                // Invalid patterns and other regex failures propagate when throwException is true;
                // otherwise they count as no match.
                if (throwException) throw;
                return false;
            }
        }
        /// <summary>
        /// Uses the wildcard expression approach to see if the specified text is a match given the rule.
        /// </summary>
        /// <remarks>Wildcard rules use the '*' to indicate that text <b>should</b> be there but can be anything.
        /// If a '*' character is specified and nothing additional is provided, empty text will match. Wildcards are used to indicate it does not matter
        /// what text is provided after the wildcard.</remarks>
        private static bool IsWildcardMatch(string text, string rule, bool ignoreCase, bool throwException)
        {
            // Create the regex
            string pattern = CreateWildcardPattern(rule, throwException);

            // Handle null pattern
            if (pattern != null)
            {
                try
                {
                    // Only the IgnoreCase option is applied; the text has already been trimmed by
                    // IsMatch when trimSpaces is true.
                    return Regex.IsMatch(text, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                }
                catch (Exception)
                {
                    // Mirrors the regex helper, so a failure becomes false unless throwException
                    // asks for the exception.
                    if (throwException) throw;
                    return false;
                }
            }
            else
            {
                // Unable to create the regex so no match
                return false;
            }
        }
    }
}
