/*
 * Wraps System.Text.RegularExpressions for matching, replacing, splitting and extracting groups.
 * It also finds email addresses, URLs and IP addresses and builds RegexOptions from flags. Each
 * operation takes the pattern as a string and has a twin that also takes RegexOptions. Replace and
 * split also come with a count, or with a count and a start position, which limit how many matches
 * are used and where scanning begins.
 */
using System.Text.RegularExpressions;

namespace Torrovio.Controls.Services;

public interface IRegexService
{
    bool IsRegexMatch(string stringValue, string regex);

    bool IsRegexMatch(string stringValue, string regex, RegexOptions regexOptions);

    string RegexReplace(string stringValue, string regex, string newValue);

    string RegexReplace(string stringValue, string regex, string newValue, RegexOptions regexOptions);

    string RegexReplace(string stringValue, string regex, string newValue, int count);

    string RegexReplace(string stringValue, string regex, string newValue, int count, RegexOptions regexOptions);

    string RegexReplace(string stringValue, string regex, string newValue, int count, int startAt);

    string RegexReplace(string stringValue, string regex, string newValue, int count, int startAt, RegexOptions regexOptions);

    Match RegexMatch(string stringValue, string regex);

    Match RegexMatch(string stringValue, string regex, RegexOptions regexOptions);

    MatchCollection RegexMatches(string stringValue, string regex);

    MatchCollection RegexMatches(string stringValue, string regex, RegexOptions regexOptions);

    string[] RegexSplit(string stringValue, string regex);

    string[] RegexSplit(string stringValue, string regex, RegexOptions regexOptions);

    string[] RegexSplit(string stringValue, string regex, int count);

    string[] RegexSplit(string stringValue, string regex, int count, RegexOptions regexOptions);

    string[] RegexSplit(string stringValue, string regex, int count, int startPosition);

    string[] RegexSplit(string stringValue, string regex, int count, int startPosition, RegexOptions regexOptions);

    /// <summary>
    /// Success comes back as the bool, and foundValue receives the text of group groupIndex. In
    /// .NET, group 0 is the whole match.
    /// </summary>
    bool ExtractGroup(string stringValue, string regex, int groupIndex, out string foundValue);

    bool ExtractGroup(string stringValue, string regex, int groupIndex, out string foundValue, RegexOptions regexOptions);

    /// <summary>
    /// This works on a Match the caller already holds, so one match can be read group by group; the
    /// success flag comes out through a parameter instead of as the return value.
    /// </summary>
    string ExtractMatchGroup(Match match, int groupIndex, out bool success);

    /// <summary>
    /// A .NET GroupCollection always includes group 0, the whole match, so a pattern with one
    /// capturing group gives a collection of two.
    /// </summary>
    GroupCollection ExtractMatchGroups(Match match, out int count);

    bool HasEmailAddress(string stringValue, out string foundValue);

    bool HasEmailAddress(string stringValue, out string foundValue, RegexOptions regexOptions);

    bool HasUrl(string stringValue, out string foundValue);

    bool HasUrl(string stringValue, out string foundValue, RegexOptions regexOptions);

    /// <summary>
    /// The address type comes from an enum nested in RegexService, which ties this interface to
    /// that class.
    /// </summary>
    bool HasIPAddress(string stringValue, RegexService.IPAddressType addressType, out string foundValue);

    bool HasIPAddress(string stringValue, RegexService.IPAddressType addressType, out string foundValue, RegexOptions regexOptions);

    /// <summary>
    /// RegexOptions is a flags enum, so each true bool adds one flag to the result. ECMAScript
    /// allows only a few companions such as IgnoreCase and Multiline. Combining it with singleLine
    /// or rightToLeft makes construction of a Regex with these options throw.
    /// </summary>
    RegexOptions BuildRegexOptions(bool compiled, bool cultureInvariant, bool ecmaScript, bool explicitCapture, bool ignoreCase, bool ignorePatternWhitespace, bool multiline, bool rightToLeft, bool singleLine);
}
