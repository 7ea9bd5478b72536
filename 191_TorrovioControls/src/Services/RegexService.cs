/*
 * Wraps System.Text.RegularExpressions behind a service interface: each public call checks its
 * arguments, builds a new Regex from the caller's pattern and options, runs one Regex operation
 * and returns the result as-is. The shorter overloads only supply RegexOptions.None and forward to
 * the full form, so each operation keeps its checks and behaviour in one place. The class has no
 * fields, so calls share no state and no parsed pattern is reused between calls. Three search
 * helpers use fixed built-in patterns for e-mail addresses, URLs and IP addresses.
 * BuildRegexOptions turns a set of flags into the RegexOptions value the other methods take.
 */
using Torrovio.RaltaRix;
using System;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Torrovio.Controls.Services;

/// <summary>
/// Provides Regular expression utilities.
/// </summary>
[Service(typeof(IRegexService), ServiceType.CrossThreaded, SupportedContainers.Both)]
[ToolboxBitmap(typeof(IRegexService), "StringUtils.bmp")]
public class RegexService : IRegexService
{


    #region Methods


    /// <summary>
    /// Returns true if the string is a match to the regex. False otherwise. 
    /// The search is case sensitive, with default regex parameters.
    /// </summary>
    /// <param name="stringValue">The string being tested.</param>
    /// <param name="regex">The regular expression.</param>
    /// <returns>True if the string is a match to the regex. False otherwise.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    public Boolean IsRegexMatch(String stringValue, String regex)
    {
        // RegexOptions.None gives case-sensitive, left-to-right matching; the checks and the match
        // itself live in the forwarded call, so behaviour changes belong there.
        return IsRegexMatch(stringValue, regex, RegexOptions.None);
    }


    /// <summary>
    /// Returns true if the string is a match to the regex. False otherwise.
    /// </summary>
    /// <param name="stringValue">The string being tested.</param>
    /// <param name="regex">The regular expression.</param>
    /// <param name="regexOptions">The options to use when running the regular expression. </param>
    /// <returns>True if the string is a match to the regex. False otherwise.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null.
    /// </exception>
    public Boolean IsRegexMatch(String stringValue, String regex, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        // Both null checks run before the pattern is parsed, so a null input is reported as
        // ArgumentNullException even when the pattern is also malformed.
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // The pattern is parsed on every call, and a malformed pattern or a bad option combination
        // surfaces as an exception from the Regex constructor rather than as a false result.
        // IsMatch is unanchored, so pattern "b" against "abc" returns true; put ^ and $ in the
        // pattern to require the whole string to match.
        return myRegEx.IsMatch(stringValue);
    }


    /// <summary>
    /// Replaces all occurances of the regular expression with the new value. 
    /// The search is case sensitive, with default regex parameters. The search
    /// begins at the start of the String.
    /// </summary>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regix to search for.</param>
    /// <param name="newValue">The string that replaces all matching sequences.</param>
    /// <returns>The new string </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/>, <paramref name="regex"/> or <paramref name="newValue"/> is null. 
    /// </exception>
    public String RegexReplace(String stringValue, String regex, String newValue)
    {
        // Forwards with RegexOptions.None; an empty newValue is allowed and removes each match,
        // and only null is refused by the full overload.
        return RegexReplace(stringValue, regex, newValue, RegexOptions.None);
    }


    /// <summary>
    /// Replaces all occurances of the regular expression with the new value. 
    /// The search begins at the start of the String.
    /// </summary>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regix to search for.</param>
    /// <param name="newValue">The string that replaces all matching sequences.</param>
    /// <param name="regexOptions">The options to use when running the regular expression. </param>
    /// <returns>The new string </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/>, <paramref name="regex"/> or <paramref name="newValue"/> is null. 
    /// </exception>
    public String RegexReplace(String stringValue, String regex, String newValue, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));
        // Each null check names its own parameter, so the exception's ParamName tells the caller
        // which of the three arguments was null.
        if (newValue is null)
            throw new ArgumentNullException(nameof(newValue));

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // Replace scans from index 0 and replaces every non-overlapping match. newValue is read as
        // a substitution pattern, so "$1" inserts the first captured group and "$$" a single
        // dollar sign. With pattern "\d+" and newValue "#", "a1b22" becomes "a#b#".
        return myRegEx.Replace(stringValue, newValue);
    }


    /// <summary>
    /// Replaces a specified count of the first matching regular expressions with the new value. 
    /// The search is case sensitive, with default regex parameters. The search
    /// begins at the start of the String.
    /// </summary>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regix to search for.</param>
    /// <param name="newValue">The string that replaces all matching sequences.</param>
    /// <param name="count">The maximum number of times the replacement will occur.</param>
    /// <returns>The new string </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/>, <paramref name="regex"/> or <paramref name="newValue"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when <paramref name="count"/> is less than zero.
    /// </exception>
    public String RegexReplace(String stringValue, String regex, String newValue, Int32 count)
    {
        // Forwards with RegexOptions.None; a count of 0 still goes through and is answered by the
        // early return in the full overload.
        return RegexReplace(stringValue, regex, newValue, count, RegexOptions.None);
    }


    /// <summary>
    /// Replaces a specified count of the first matching regular expressions with the new value. 
    /// The search begins at the start of the String.
    /// </summary>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regix to search for.</param>
    /// <param name="newValue">The string that replaces all matching sequences.</param>
    /// <param name="count">The maximum number of times the replacement will occur.</param>
    /// <param name="regexOptions">The options to use when running the regular expression. </param>
    /// <returns>The new string </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/>, <paramref name="regex"/> or <paramref name="newValue"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when <paramref name="count"/> is less than zero.
    /// </exception>
    public String RegexReplace(String stringValue, String regex, String newValue, Int32 count, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));
        if (newValue is null)
            throw new ArgumentNullException(nameof(newValue));
        // Negative counts stop here, so replacing every match is done through the overloads
        // without a count, not through a negative value.
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count));

        // If there are not any occurances, then just return a copy. 
        // Note that count is allowed to be zero and null if no occurances ar being replaced. We have to check ourselves 
        // because .NET Regex will throw an argument exception otherwise.
        if (count == 0)
            return stringValue;

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // Only the first count matches from the start are replaced: with pattern "a", newValue "x"
        // and count 2, "aaaa" becomes "xxaa". Because the zero-count return comes before this
        // construction, a malformed pattern is not reported when count is 0.
        return myRegEx.Replace(stringValue, newValue, count);
    }


    /// <summary>
    /// Replaces a specified count of the first matching regular expressions with the new value. The
    /// search begins at a specified number of characters in.
    /// </summary>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regix to search for.</param>
    /// <param name="newValue">The string that replaces all matching sequences.</param>
    /// <param name="count">The maximum number of times the replacement will occur.</param>
    /// <param name="startAt">The zero-based character position in the input string where the search begins.</param>
    /// <returns>The new string </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/>, <paramref name="regex"/> or <paramref name="newValue"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when <paramref name="count"/> or <paramref name="startAt"/> is less than zero.
    /// </exception>
    public String RegexReplace(String stringValue, String regex, String newValue, Int32 count, Int32 startAt)
    {
        // Forwards with RegexOptions.None; startAt keeps its meaning as a zero-based index into
        // stringValue.
        return RegexReplace(stringValue, regex, newValue, count, startAt, RegexOptions.None);
    }


    /// <summary>
    /// Replaces a specified count of the first matching regular expressions with the new value. The
    /// search begins at a specified number of characters in.
    /// </summary>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regix to search for.</param>
    /// <param name="newValue">The string that replaces all matching sequences.</param>
    /// <param name="count">The maximum number of times the replacement will occur.</param>
    /// <param name="startAt">The zero-based character position in the input string where the search begins.</param>
    /// <param name="regexOptions">The options to use when running the regular expression. </param>
    /// <returns>The new string </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/>, <paramref name="regex"/> or <paramref name="newValue"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when <paramref name="count"/> or <paramref name="startAt"/> is less than zero.
    /// </exception>
    public String RegexReplace(String stringValue, String regex, String newValue, Int32 count, Int32 startAt, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));
        if (newValue is null)
            throw new ArgumentNullException(nameof(newValue));
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count));
        // Only the lower bound of startAt is checked here; a value past the end of stringValue is
        // passed on to Regex.Replace unchanged.
        if (startAt < 0)
            throw new ArgumentOutOfRangeException(nameof(startAt));

        // If there are not any occurances, then just return a copy. 
        // Note that count is allowed to be zero and null if no occurances are being replaced. We have to check ourselves 
        // because .NET Regex will throw an argument exception otherwise.
        if (count == 0)
            return stringValue;

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // Text before startAt is copied into the result untouched and matching begins at that
        // index. With pattern "a", newValue "x", count 5 and startAt 2, "aaaa" becomes "aaxx",
        // because only two matches lie at or after index 2.
        return myRegEx.Replace(stringValue, newValue, count, startAt);
    }


    /// <summary>
    /// Searches the input string for a substring that matches a regular expression pattern and returns the first occurrence as a single Match object.
    /// </summary>
    /// <remarks>The default matching semantics are case sensitive, without regular expression parameters.</remarks>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regular expression pattern to search for in the input string.</param>
    /// <returns>A Match object containing information about the first successful match found in the input string, or an empty Match object if no match is found.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    public Match RegexMatch(String stringValue, String regex)
    {
        // Forwards with RegexOptions.None; the returned Match is never null, so callers test
        // Match.Success instead of comparing with null.
        return RegexMatch(stringValue, regex, RegexOptions.None);
    }


    /// <summary>
    /// Searches the input string for a substring that matches a regular expression pattern and returns the first occurrence as a single Match object.
    /// </summary>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regular expression pattern to search for in the input string.</param>
    /// <param name="regexOptions">A bitwise OR combination of regular expression option values that control the behavior of the regular expression
    /// matching process.</param>
    /// <returns>A Match object containing information about the first successful match found in the input string, or an empty Match object if no match is found.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="stringValue"/> or <paramref name="regex"/> is null.
    /// </exception>
    public Match RegexMatch(String stringValue, String regex, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        // Same null checks as IsRegexMatch; a miss gives a Match whose Success is false and whose
        // Value is empty.
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // Only the leftmost match is returned; Match.NextMatch on the result continues the search
        // after it, and ExtractMatchGroup or ExtractMatchGroups can read its groups.
        return myRegEx.Match(stringValue);
    }


    /// <summary>
    /// Searches the input string for all substrings that match a regular expression pattern with default regular expression parameters.
    /// </summary>
    /// <remarks>The default matching semantics are case sensitive, without regular expression parameters.</remarks>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regular expression pattern to search for in the input string.</param>
    /// <returns>A collection of Match objects representing all matches found in the input string. The collection is empty if no matches are found.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    public MatchCollection RegexMatches(String stringValue, String regex)
    {
        // Forwards with RegexOptions.None; no matches gives a collection with Count 0, never null.
        return RegexMatches(stringValue, regex, RegexOptions.None);
    }


    /// <summary>
    /// Searches the input string for all substrings that match a regular expression pattern.
    /// </summary>
    /// <param name="stringValue">The string in question.</param>
    /// <param name="regex">The regular expression pattern to search for in the input string</param>
    /// <param name="regexOptions">A bitwise OR combination of regular expression option values that control the behavior of the regular expression
    /// matching process.</param>
    /// <returns>A collection of Match objects representing all matches found in the input string. The collection is empty if no matches are found.</returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="stringValue"/> or <paramref name="regex"/> is null.
    /// </exception>
    public MatchCollection RegexMatches(String stringValue, String regex, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // Matches do not overlap: pattern "aa" on "aaa" yields one match at index 0. The
        // collection is filled as it is enumerated or counted, so the time spent matching is paid
        // when the caller first reads it.
        return myRegEx.Matches(stringValue);
    }


    /// <summary>
    /// Splits the input string into an array of substrings at the positions defined by a regular expression 
    /// pattern with default regular expression parameters. The pattern match is case sensitive. The search
    /// begins at the start of the String.
    /// </summary>
    /// <remarks>If a sequence is encountered that matches a capture group in the regular expression, separate elements are
    /// created for each group match within the result array. This method does not include the value of the pattern match itself in the
    /// result array.</remarks>
    /// <param name="stringValue">The input string to split.</param>
    /// <param name="regex">The regular expression pattern used to identify delimiters.</param>
    /// <returns>An array of strings resulting from the split operation. The array holds only the input string if no matches are found.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Raised if a regular expression parsing error occurs.
    /// </exception>
    public String[] RegexSplit(String stringValue, String regex)
    {
        // Forwards with RegexOptions.None; a pattern that never matches yields a one-element array
        // holding stringValue.
        return RegexSplit(stringValue, regex, RegexOptions.None);
    }


    /// <summary>
    /// Splits the input string into an array of substrings at the positions defined by a regular 
    /// expression pattern. The search begins at the start of the String.
    /// </summary>
    /// <remarks>If a sequence is encountered that matches a capture group in the regular expression, separate elements are
    /// created for each group match within the result array. This method does not include the value of the pattern match itself in the
    /// result array.</remarks>
    /// <param name="stringValue">The input string to split.</param>
    /// <param name="regex">The regular expression pattern used to identify delimiters.</param>
    /// <param name="regexOptions">A bitwise OR combination of regular expression option values that control how the regular
    /// expression engine processes the input string.</param>
    /// <returns>An array of strings resulting from the split operation. The array holds only the input string if no matches are found.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Raised if a regular expression parsing error occurs.
    /// </exception>
    public String[] RegexSplit(String stringValue, String regex, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        // An empty stringValue is allowed; only null is refused before the pattern is built.
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // Split cuts at every match, so adjacent delimiters give empty strings: pattern "," on
        // "a,,b" gives "a", "" and "b", and a delimiter at either end gives an empty first or last
        // element.
        return myRegEx.Split(stringValue);
    }


    /// <summary>
    /// Splits the input string into an array of substrings at the positions defined by a regular 
    /// expression pattern with case sensitive default parameters. The search begins at the start 
    /// of the String.
    /// </summary>
    /// <remarks>If a sequence is encountered that matches a capture group in the regular expression, separate elements are
    /// created for each group match within the result array. This method does not include the value of the pattern match itself in the
    /// result array.</remarks>
    /// <param name="stringValue">The input string to split.</param>
    /// <param name="regex">The regular expression pattern used to identify delimiters.</param>
    /// <param name="count">The maximum number of array elements to return. If the number of items found exceeds this value,
    /// the last element in the array will contain the rest of the string.</param>
    /// <returns>An array of strings resulting from the split operation. The array holds only the input string if no matches are found.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when count is less than zero.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Raised if a regular expression parsing error occurs.
    /// </exception>
    public String[] RegexSplit(String stringValue, String regex, Int32 count)
    {
        // Forwards with RegexOptions.None, so count's range check and the single-element shortcut
        // stay in the full overload.
        return RegexSplit(stringValue, regex, count, RegexOptions.None);
    }


    /// <summary>
    /// Splits the input string into an array of substrings at the positions defined by a regular 
    /// expression pattern. The search begins at the start of the String.
    /// </summary>
    /// <remarks>If a sequence is encountered that matches a capture group in the regular expression, separate elements are
    /// created for each group match within the result array. This method does not include the value of the pattern match itself in the
    /// result array.</remarks>
    /// <param name="stringValue">The input string to split.</param>
    /// <param name="regex">The regular expression pattern used to identify delimiters.</param>
    /// <param name="count">The maximum number of array elements to return. If the number of items found exceeds this value,
    /// the last element in the array will contain the rest of the string.</param>
    /// <param name="regexOptions">A bitwise OR combination of regular expression option values that control how the regular
    /// expression engine processes the input string.</param>
    /// <returns>An array of strings resulting from the split operation. The array holds only the input string if no matches are found.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when count is less than zero.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Raised if a regular expression parsing error occurs.
    /// </exception>
    public String[] RegexSplit(String stringValue, String regex, Int32 count, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));
        // Count 0 passes this check and reaches Regex.Split unchanged; only a count of 1 is
        // answered early below.
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count));

        // For performance sake we are just going to return the input string.
        if (count == 1)
            return new String[] { stringValue };

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // At most count - 1 cuts are made and the last element carries the rest: with count 2 and
        // pattern ",", "a,b,c" gives "a" and "b,c". The count-1 shortcut above returns a single
        // element without building a Regex, so a malformed pattern is not reported for count 1.
        return myRegEx.Split(stringValue, count);
    }


    /// <summary>
    /// Splits the input string into an array of substrings at the positions defined by a regular 
    /// expression pattern with case sensitive default parameters. The search begins in the 
    /// character position defined by the startPosition param.
    /// </summary>
    /// <remarks>If a sequence is encountered that matches a capture group in the regular expression, separate elements are
    /// created for each group match within the result array. This method does not include the value of the pattern match itself in the
    /// result array.</remarks>
    /// <param name="stringValue">The input string to split.</param>
    /// <param name="regex">The regular expression pattern used to identify delimiters.</param>
    /// <param name="count">The maximum number of array elements to return. If the number of items found exceeds this value,
    /// the last element in the array will contain the rest of the string.</param>
    /// <param name="startPosition">The zero-based character position in the input string where the search begins.</param>
    /// <returns>An array of strings resulting from the split operation. The array holds only the input string if no matches are found.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when count or startPosition is less than zero.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Raised if a regular expression parsing error occurs.
    /// </exception>
    public String[] RegexSplit(String stringValue, String regex, Int32 count, Int32 startPosition)
    {
        // Forwards with RegexOptions.None; startPosition is a zero-based index into stringValue.
        return RegexSplit(stringValue, regex, count, startPosition, RegexOptions.None);
    }


    /// <summary>
    /// Splits the input string into an array of substrings at the positions defined by a regular expression 
    /// pattern. The search begins at the character position given in, startPosition.
    /// </summary>
    /// <remarks>If a sequence is encountered that matches a capture group in the regular expression, separate elements are
    /// created for each group match within the result array. This method does not include the value of the pattern match itself in the
    /// result array.</remarks>
    /// <param name="stringValue">The input string to split.</param>
    /// <param name="regex">The regular expression pattern used to identify delimiters.</param>
    /// <param name="count">The maximum number of array elements to return. If the number of items found exceeds this value,
    /// the last element in the array will contain the rest of the string.</param>
    /// <param name="startPosition">The zero-based character position in the input string where the search begins.</param>
    /// <param name="regexOptions">A bitwise OR combination of regular expression option values that control how the regular
    /// expression engine processes the input string.</param>
    /// <returns>An array of strings resulting from the split operation. The array holds only the input string if no matches are found.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when count or startPosition is less than zero.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Raised if a regular expression parsing error occurs.
    /// </exception>
    public String[] RegexSplit(String stringValue, String regex, Int32 count, Int32 startPosition, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count));
        // As with count, only the lower bound is checked; an index past the end of stringValue is
        // passed on to Regex.Split.
        if (startPosition < 0)
            throw new ArgumentOutOfRangeException(nameof(startPosition));

        // For performance sake we are just going to return the input string.
        if (count == 1)
            return new String[] { stringValue };

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // Delimiters are looked for only at or after startPosition, but text before it is kept at
        // the front of the first element: with pattern ",", count 5 and startPosition 2, "a,b,c"
        // gives "a,b" and "c".
        return myRegEx.Split(stringValue, count, startPosition);
    }


    /// <summary>
    /// Examines the input string for a match and, if found, returns the value of the indicated group within the
    /// match. Default regular expression parameters that control how the regular expression engine processes 
    /// the input string.
    /// </summary>
    /// <param name="stringValue">The string being examined.</param>
    /// <param name="regex">The regular expression.</param>
    /// <param name="groupIndex">The zero-based index of the group to return.</param>
    /// <param name="foundValue">The found value.</param>
    /// <returns>True if successful. False otherwise when the foundValue will be String.Empty.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when <paramref name="groupIndex"/> is out of bounds. 
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Raised if a regular expression parsing error occurs.
    /// </exception>
    public Boolean ExtractGroup(String stringValue, String regex, Int32 groupIndex, out String foundValue)
    {
        // Forwards with RegexOptions.None; the full overload assigns foundValue on every path that
        // returns normally.
        return ExtractGroup(stringValue, regex, groupIndex, out foundValue, RegexOptions.None);
    }


    /// <summary>
    /// Examines the input string for a match and, if found, returns the value of the indicated group within the
    /// match.
    /// </summary>
    /// <param name="stringValue">The string being examined.</param>
    /// <param name="regex">The regular expression.</param>
    /// <param name="groupIndex">The zero-based index of the group to return.</param>
    /// <param name="foundValue">The found value.</param>
    /// <param name="regexOptions">The options to use when running the regular expression. </param>
    /// <returns>True if successful. False otherwise when the foundValue will be String.Empty.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> or <paramref name="regex"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when <paramref name="groupIndex"/> is out of bounds. 
    /// </exception>
    /// <exception cref="ArgumentException">
    /// Raised if a regular expression parsing error occurs.
    /// </exception>
    public Boolean ExtractGroup(String stringValue, String regex, Int32 groupIndex, out String foundValue, RegexOptions regexOptions)
    {
        // Check params.
        if (stringValue is null)
            throw new ArgumentNullException(nameof(stringValue));
        if (regex is null)
            throw new ArgumentNullException(nameof(regex));
        // Only negative indexes are refused here; an index past the last group is left to the
        // group lookup below.
        if (groupIndex < 0)
            throw new ArgumentOutOfRangeException(nameof(groupIndex));

        // Create RegEx.
        Regex myRegEx = new Regex(regex, regexOptions);
        // Only the first match from the start of stringValue is examined; later matches are never
        // tried, even when the first leaves the requested group unmatched.
        Match myMatch = myRegEx.Match(stringValue);
        // Group 0 is the whole match and 1 upward are the capture groups in pattern order. An
        // index beyond the pattern's groups, like a failed match, yields an unsuccessful group
        // rather than an exception, so both end in false with an empty foundValue.
        Group myGroup = myMatch.Groups[groupIndex];               
        // ToString gives the group's captured text, String.Empty when the group took no part in
        // the match: with pattern "(\d+)-(\d+)", groupIndex 2 and input "10-20", foundValue is
        // "20".
        foundValue = myGroup.ToString();
        // Success, not the length of foundValue, decides the result, because a group can capture
        // an empty string: pattern "a(b*)" with groupIndex 1 on "a" returns true with foundValue
        // empty.
        return myGroup.Success;
    }


    /// <summary>
    /// Returns a Group object from within a Match object indicated by groupIndex.
    /// </summary>
    /// <param name="match">A Match object.</param>
    /// <param name="groupIndex">The group number in the target Match object. </param>
    /// <param name="success">A boolean set to True if successful. False otherwise.</param>
    /// <returns>the matched string found in the group.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="match"/> is null. 
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Raised when <paramref name="groupIndex"/> is out of bounds. 
    /// </exception>
    public String ExtractMatchGroup(Match match, Int32 groupIndex, out Boolean success)
    {
        // Check params
        if (match is null) throw new ArgumentNullException(nameof(match));
        // The Match comes from an earlier call such as RegexMatch; a failed Match is accepted and
        // simply yields an unsuccessful group.
        if (groupIndex < 0) throw new ArgumentOutOfRangeException(nameof(groupIndex));

        // Same lookup rule as ExtractGroup: an index past the last group gives an unsuccessful
        // group instead of an exception.
        Group group = match.Groups[groupIndex];
        success = group.Success;
        // The text is String.Empty whenever success is false, so callers check success to tell an
        // empty capture from no capture.
        return group.ToString();
    }


    /// <summary>
    /// Returns the groups of a Match object and their number.
    /// </summary>
    /// <param name="match">A Match object.</param>
    /// <param name="count">The number of groups in the Match object.</param>
    /// <returns>The groups of the Match object.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="match"/> is null. 
    /// </exception>
    public GroupCollection ExtractMatchGroups(Match match, out Int32 count)
    {
        // Check params
        if (match is null) throw new ArgumentNullException(nameof(match));

        GroupCollection groups = match.Groups;
        // Count includes group 0, the whole match, so a successful match of pattern "(a)(b)" on
        // "ab" gives count 3, with the capture groups at indexes 1 and 2.
        count = groups.Count;
        return groups;
    }


    /// <summary>
    /// Searches the input string for an Email address and returns the found value.
    /// WARNING!!! This regex may not accept all valid email addresses and only performs simple syntax checks. 
    /// It's impossible to perfectly match an email. For more information, see:
    /// https://stackoverflow.com/questions/201323/how-to-validate-an-email-address-using-a-regular-expression
    /// </summary>
    /// <param name="stringValue">The string being checked.</param>
    /// <param name="foundValue">The found value, if any. This is String.Empty if none was found.</param>
    /// <returns>Returns True if an email address was found. False otherwise.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> is null. 
    /// </exception>
    public Boolean HasEmailAddress(String stringValue, out String foundValue)
    {
        // Forwards with RegexOptions.None; IgnoreCase is not needed, since the built-in pattern
        // already lists upper and lower case letters.
        return HasEmailAddress(stringValue, out foundValue, RegexOptions.None);
    }


    /// <summary>
    /// Searches the input string for an Email address and returns the found value.
    /// WARNING!!! This regex may not accept all valid email addresses and only performs simple syntax checks. 
    /// It's impossible to perfectly match an email. For more information, see:
    /// https://stackoverflow.com/questions/201323/how-to-validate-an-email-address-using-a-regular-expression
    /// </summary>
    /// <param name="stringValue">The string being checked.</param>
    /// <param name="foundValue">The found value, if any. This is String.Empty if none was found.</param>
    /// <param name="regexOptions">The options to use when running the regular expression. </param>
    /// <returns>Returns True if an email address was found. False otherwise.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> is null. 
    /// </exception>
    public Boolean HasEmailAddress(String stringValue, out String foundValue, RegexOptions regexOptions)
    {
        // Check params
        if (stringValue is null) throw new ArgumentNullException(nameof(stringValue));

        // Initalize
        foundValue = String.Empty;

        // Compile Regrex
        String regex = @"[\w.-]+@[a-zA-Z0-9-.]+\.[a-zA-Z]{2,63}";
        Regex myRegEx = new Regex(regex, regexOptions);
        // Matching is unanchored and returns the leftmost hit, so surrounding text is ignored and
        // only the first address in stringValue is reported.
        Match match = myRegEx.Match(stringValue);
        // The pattern has no capture groups, so group 0, the whole match, is the only group read
        // and its Success equals Match.Success.
        Boolean found = match.Groups[0].Success;
        // On a miss foundValue keeps the String.Empty set above, so every false result comes with
        // an empty string.
        if (found)
            foundValue = $"{match.Groups[0]}";

        return found;
    }


    /// <summary>
    /// Searches the input string for a Url and returns the found value. WARNING!!! This regex will only match URI with
    /// a scheme (like "http:" or "file:"). It only accepts a subset of the "generic and registered schemes" Uris defined 
    /// by rfc2396 (http://www.faqs.org/rfcs/rfc2396.html).
    /// </summary>
    /// <param name="stringValue">The string being checked.</param>
    /// <param name="foundValue">The found value, if any. This is String.Empty if none was found.</param>
    /// <returns>Returns True if a Url was found. False otherwise.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> is null. 
    /// </exception>
    public Boolean HasUrl(String stringValue, out String foundValue)
    {
        // Forwards with RegexOptions.None; the built-in pattern lists both letter cases itself.
        return HasUrl(stringValue, out foundValue, RegexOptions.None);
    }


    /// <summary>
    /// Searches the input string for a Url and returns the found value. WARNING!!! This regex will only match URI with
    /// a scheme (like "http:" or "file:"). It only accepts a subset of the "generic and registered schemes" Uris defined 
    /// by rfc2396 (http://www.faqs.org/rfcs/rfc2396.html).
    /// </summary>
    /// <param name="stringValue">The string being checked.</param>
    /// <param name="foundValue">The found value, if any. This is String.Empty if none was found.</param>
    /// <param name="regexOptions">The options to use when running the regular expression. </param>
    /// <returns>Returns True if a Url was found. False otherwise.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> is null. 
    /// </exception>
    public Boolean HasUrl(String stringValue, out String foundValue, RegexOptions regexOptions)
    {
        // Check params
        if (stringValue is null) throw new ArgumentNullException(nameof(stringValue));

        // Initalize
        foundValue = String.Empty;

        // Compile Regrex
        String regex = @"[a-zA-Z]{2,10}://([\w]+(:[\w]+)?@)?[\w\-.]+(:[0-9]{1,5})?(/[\w-.]+)*/?(\?[\w=%&-@/$.]+)?(\#[\w]+)?";
        Regex myRegEx = new Regex(regex, regexOptions);
        Match match = myRegEx.Match(stringValue);
        Boolean found = match.Groups[0].Success;
        if (found)
            foundValue = $"{match.Groups[0]}";

        // foundValue is the String.Empty set above whenever this returns false.
        return found;
    }


    /// <summary>
    /// Searches the input string for a Ip Address and returns the found value. If IPv4ElseIPv6 or IPv6ElseIPv4 is specified then
    /// the input is checked against both addresses. Valid examples are:
    /// IPv4 Addresses: 
    ///        192.168.1.10, 10.0.0.0, 10.0.0.1, 127.0.0.1
    ///        http://127.0.0.1:80
    /// IPv4 Address representation: 
    ///        0xc0a80016, 0xC0A80016, 0x1021  
    /// IPv6 Address:
    ///        2001:db8:85a3:0000:0000:8a2e:0370:7334, 2001:db8:85a3::8a2e:0370:7334,2001:0db8:0000:0000:0000:0000:0000:0001
    ///        2001:0db8::0001, fe80::1ff:fe23:4567:890a, fe80::ab77:ff00:17:64a4, (::) - equals 0:0:0:0:0:0:0:0 (Absenting all)
    ///        (::1) - Empty IPv6 address which is: 0000:0000:0000:0000:0000:0000:0000:0001, http://[2001:db8::1]:80
    /// Links used:
    /// http://www.regular-expressions.info/examples.html
    /// http://www.nirsoft.net/utils/subnet_calculator.html
    ///
    /// </summary>
    /// <param name="stringValue">The string being checked.</param>
    /// <param name="addressType">Searches for IPv4, IPv6 or both in a defined order. </param>
    /// <param name="foundValue">The found value, if any. This is String.Empty if none was found.</param>
    /// <returns>Returns True if an Ip Address of the type specified was found. False otherwise.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> is null. 
    /// </exception>
    public Boolean HasIPAddress(String stringValue, IPAddressType addressType, out String foundValue)
    {
        // Forwards with RegexOptions.None; addressType alone decides which of the two built-in
        // patterns run and in which order.
        return HasIPAddress(stringValue, addressType, out foundValue, RegexOptions.None);
    }


    /// <summary>
    /// Searches the input string for a Ip Address and returns the found value. If IPv4ElseIPv6 or IPv6ElseIPv4 is specified then
    /// the input is checked against both addresses. Valid examples are:
    /// IPv4 Addresses: 
    ///        192.168.1.10, 10.0.0.0, 10.0.0.1, 127.0.0.1
    ///        http://127.0.0.1:80
    /// IPv4 Address representation: 
    ///        0xc0a80016, 0xC0A80016, 0x1021  
    /// IPv6 Address:
    ///        2001:db8:85a3:0000:0000:8a2e:0370:7334, 2001:db8:85a3::8a2e:0370:7334,2001:0db8:0000:0000:0000:0000:0000:0001
    ///        2001:0db8::0001, fe80::1ff:fe23:4567:890a, fe80::ab77:ff00:17:64a4, (::) - equals 0:0:0:0:0:0:0:0 (Absenting all)
    ///        (::1) - Empty IPv6 address which is: 0000:0000:0000:0000:0000:0000:0000:0001, http://[2001:db8::1]:80
    /// Links used:
    /// http://www.regular-expressions.info/examples.html
    /// http://www.nirsoft.net/utils/subnet_calculator.html
    ///
    /// </summary>
    /// <param name="stringValue">The string being checked.</param>
    /// <param name="addressType">Searches for IPv4, IPv6 or both in a defined order. </param>
    /// <param name="foundValue">The found value, if any. This is String.Empty if none was found.</param>
    /// <param name="regexOptions">The options to use when running the regular expression. </param>
    /// <returns>Returns True if an Ip Address of the type specified was found. False otherwise.</returns>
    /// <exception cref="ArgumentNullException">
    /// Raised when <paramref name="stringValue"/> is null. 
    /// </exception>
    public Boolean HasIPAddress(String stringValue, IPAddressType addressType, out String foundValue, RegexOptions regexOptions)
    {
        // Check params
        if (stringValue is null) throw new ArgumentNullException(nameof(stringValue));
        // Cleared before any pattern runs, so every false return, including the single-pattern
        // misses, leaves an empty string.
        foundValue = String.Empty;

        // Compile Regrexes
        String ipv4 = @"((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d?\d)";
        String ipv6 = @"((([0-9a-fA-F]{0,4}:){2,5})((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d?\d))|(([0-9a-fA-F]{0,4}:){2,7}[0-9a-fA-F]{1,4})|::";

        // Determine regex to check first
        Regex myRegEx;
        // IPv6 goes first only for IPv6Only and IPv6ElseIPv4; IPv4Only, IPv4ElseIPv6 and any other
        // value start with the IPv4 pattern.
        if (addressType == IPAddressType.IPv6Only || addressType == IPAddressType.IPv6ElseIPv4)
            myRegEx = new Regex(ipv6, regexOptions);
        else
            myRegEx = new Regex(ipv4, regexOptions);

        // Run first regex
        Match match = myRegEx.Match(stringValue);
        if (match.Success)
        {
            foundValue = $"{match.Groups[0]}";
            return true;                // Found match
        }

        // Decide on second regex
        switch (addressType)
        {
            // IPv4 missed, so the same input is tried with the IPv6 pattern: "fe80::1" fails the
            // dotted pattern and is found on this second pass.
            case IPAddressType.IPv4ElseIPv6:

                // Set regex
                myRegEx = new Regex(ipv6, regexOptions);
                break;

            case IPAddressType.IPv6ElseIPv4:

                // Set regex
                myRegEx = new Regex(ipv4, regexOptions);
                break;

            // IPv4Only, IPv6Only and any other value get one pattern only; their miss ends here
            // with foundValue still empty.
            default:

                // Not found
                return false;
        }

        // Run second regex
        match = myRegEx.Match(stringValue);
        // foundValue is set only on success; a miss on both patterns leaves the String.Empty
        // assigned at the start.
        if (match.Success)
            foundValue = $"{match.Groups[0]}";

        // Return result
        return match.Success;
    }


    /// <summary>
    /// Returns a bit wise flag for the values passed into the method.
    /// </summary>
    /// <param name="compiled">Specifies that the regular expression is precompiled into an
    /// assembly.</param>
    /// <param name="cultureInvariant">Specifies that cultural differences in language is ignored.
    /// </param>
    /// <param name="ecmaScript">Enables ECMAScript-compliant behavior for the expression.</param>
    /// <param name="explicitCapture">Specifies that the only valid captures are explicitly named
    /// or numbered groups of the form (?&lt;name&gt;...). </param>
    /// <param name="ignoreCase">Specifies case-insensitive matching.</param>
    /// <param name="ignorePatternWhitespace">Eliminates unescaped white space from the pattern and
    /// enables comments marked with #. </param>
    /// <param name="multiline">Multiline mode. Changes the meaning of ^ and $ so they
    /// match at the beginning and end, respectively, of any line.</param>
    /// <param name="rightToLeft">Specifies that the search will be from right to left instead of
    /// left to right.</param>
    /// <param name="singleLine">Specifies single-line mode. Changes the meaning of the
    /// dot (.) so it matches every character (instead of every character except
    /// \n).</param>
    /// <returns>A RegexOptions that can be passed to the Regex constructor.</returns>
    public RegexOptions BuildRegexOptions(Boolean compiled, Boolean cultureInvariant, Boolean ecmaScript, Boolean explicitCapture,
                                            Boolean ignoreCase, Boolean ignorePatternWhitespace, Boolean multiline, Boolean rightToLeft,
                                            Boolean singleLine)
    {
        // Each flag is OR-ed into None, so all false gives RegexOptions.None, the value the short
        // overloads pass. The combination is not checked here: ECMAScript may only be joined with
        // IgnoreCase, Multiline and Compiled, and any other mix makes the Regex constructor in the
        // other methods throw ArgumentOutOfRangeException.
        RegexOptions myRegExOptions = RegexOptions.None;

        // Compiled makes construction slower to speed up matching, and every method here builds a
        // new Regex per call, so that construction cost is paid on each call.
        if (compiled)
            myRegExOptions |= RegexOptions.Compiled;
        if (cultureInvariant)
            myRegExOptions |= RegexOptions.CultureInvariant;
        if (ecmaScript)
            myRegExOptions |= RegexOptions.ECMAScript;
        if (explicitCapture)
            myRegExOptions |= RegexOptions.ExplicitCapture;
        // IgnoreCase uses the current culture's casing rules unless cultureInvariant is also set.
        if (ignoreCase)
            myRegExOptions |= RegexOptions.IgnoreCase;
        if (ignorePatternWhitespace)
            myRegExOptions |= RegexOptions.IgnorePatternWhitespace;
        if (multiline)
            myRegExOptions |= RegexOptions.Multiline;
        // RightToLeft changes which match is found first: RegexMatch, ExtractGroup and the Has
        // methods then report the last occurrence in stringValue instead of the first.
        if (rightToLeft)
            myRegExOptions |= RegexOptions.RightToLeft;
        // Singleline only changes what the dot matches and is independent of Multiline; both may
        // be set together.
        if (singleLine)
            myRegExOptions |= RegexOptions.Singleline;
        return myRegExOptions;
    }

    #endregion Methods


    #region Nested Types


    /// <summary>
    /// Defines the type of Ip Address to search for.
    /// </summary>
    public enum IPAddressType
    {
        /// <summary>
        /// Searches for a IP v4 Ip Adddress. Valid examples are:
        /// 10.0.0.0/8
        /// 172.16.0.0/12
        /// 192.168.0.0/16
        /// </summary>
        IPv4Only,

        /// <summary>
        /// Searches for a IP v6 Ip Adddress.
        /// IPv6 Address:
        ///        2001:db8:85a3:0000:0000:8a2e:0370:7334, 2001:db8:85a3::8a2e:0370:7334,2001:0db8:0000:0000:0000:0000:0000:0001
        ///        2001:0db8::0001, fe80::1ff:fe23:4567:890a, fe80::ab77:ff00:17:64a4, (::) - equals 0:0:0:0:0:0:0:0 (Absenting all)
        ///        (::1) - Empty IPv6 address which is: 0000:0000:0000:0000:0000:0000:0000:0001, http://[2001:db8::1]:80
        /// </summary>
        IPv6Only,

        /// <summary>
        /// Searches for any variant of an IP v4 Ip Adddress first and then searches for IPv6 if no IPv4 address is found.
        /// </summary>
        IPv4ElseIPv6,

        /// <summary>
        /// Searches for any variant of an IP v6 Ip Adddress first and then searches for IPv4 if no IPv6 address is found.
        /// </summary>
        IPv6ElseIPv4
    }

    #endregion Nested Types
}
