/*
 * String helpers that take the string to work on as an argument. They cover concatenation,
 * formatting, comparison, regex tests and replacement, length, containment, and a check for a
 * database null or an empty value.
 */
using System;

namespace Torrovio.Controls.Services;

public interface ILegacyStringService
{
    string Concat(string stringValue, string stringAdd);

    string Concat(string stringValue, string stringAdd1, string stringAdd2);

    string Concat(string stringValue, string stringAdd1, string stringAdd2, string stringAdd3);

    string Concat(string stringValue, string stringAdd1, string stringAdd2, string stringAdd3, string stringAdd4);

    /// <summary>
    /// With one to four extra strings, C# picks the fixed-arity Concat overloads over this params
    /// form. An overload that applies in normal form beats one that applies only in expanded form,
    /// and the same rule chooses among the Format overloads.
    /// </summary>
    string Concat(params string[] list);

    string Format(string formatString, string stringValue0);

    string Format(string formatString, string stringValue0, string stringValue1);

    string Format(string formatString, string stringValue0, string stringValue1, string stringValue2);

    string Format(string formatString, string stringValue0, string stringValue1, string stringValue2, string stringValue3);

    string Format(string formatString, params string[] list);

    /// <summary>
    /// The typed Format overloads take int, double, decimal, bool or DateTime directly, so the
    /// caller does not format the value into a string first.
    /// </summary>
    string Format(string formatString, int intValue);

    string Format(string formatString, double doubleValue);

    string Format(string formatString, decimal decimalValue);

    string Format(string formatString, bool boolValue);

    string Format(string formatString, DateTime datetimeValue);

    bool Equals(string string0, string string1, StringComparison stringComparisonType);

    bool IsRegexMatch(string stringValue, string expression);

    string RegexReplace(string stringValue, string expression, string newValue);

    /// <summary>
    /// The count and startat arguments limit how many matches are replaced and where the search
    /// begins.
    /// </summary>
    string RegexReplace(string stringValue, string expression, string newValue, int count, int startat);

    string RegexReplace(string stringValue, string expression, string newValue, int count);

    int Length(string stringValue);

    bool Contains(string stringValue, string seekString);

    /// <summary>
    /// The input is typed object, so database values, DBNull among them, can be passed without
    /// converting them first.
    /// </summary>
    bool IsDBNullOrEmpty(object input);
}
