/*
 * DateTime helpers that are internal, so they can be seen only inside this assembly. They take the
 * value to act on as the first argument and cover parts, arithmetic, comparison, parsing and
 * formatting. They overlap IDateTimeService but differ in shape: Compare returns an int, and the
 * two-DateTime CompareTo returns a nested CompareResult.
 */
using System;

namespace Torrovio.Controls.Services;

internal interface ILegacyDateTimeService
{
    /// <summary>
    /// This CompareTo returns a type nested in LegacyDateTimeService, which ties the interface to
    /// that class, while the CompareTo that takes object returns an int.
    /// </summary>
    LegacyDateTimeService.CompareResult CompareTo(System.DateTime date1, System.DateTime date2);

    /// <summary>
    /// This Date overload takes two values and returns a bool, while the Date declared last takes
    /// one value and returns a DateTime.
    /// </summary>
    bool Date(System.DateTime Value1, System.DateTime Value2);

    /// <summary>
    /// Equals and CompareTo each have a form whose second value is typed object, so a second value
    /// of any type can be passed to them.
    /// </summary>
    bool Equals(System.DateTime Value1, object value2);

    int CompareTo(System.DateTime Value, object value2);

    int Day(System.DateTime Value);

    int DayOfWeek(System.DateTime Value);

    int DayOfYear(System.DateTime Value);

    int Hour(System.DateTime Value);

    int Millisecond(System.DateTime Value);

    int Minute(System.DateTime Value);

    int Month(System.DateTime Value);

    int Second(System.DateTime Value);

    long Ticks(System.DateTime Value);

    TimeSpan TimeOfDay(System.DateTime Value);

    int Year(System.DateTime Value);

    DateTime Add(System.DateTime Value, TimeSpan value2);

    DateTime AddDays(System.DateTime Value, double value2);

    DateTime AddHours(System.DateTime Value, double value2);

    DateTime AddMilliseconds(System.DateTime Value, double value2);

    DateTime AddMinutes(System.DateTime Value, double value2);

    DateTime AddMonths(System.DateTime Value, int months);

    DateTime AddSeconds(System.DateTime Value, double value2);

    DateTime AddTicks(System.DateTime Value, long value2);

    DateTime AddYears(System.DateTime Value, int value2);

    int Compare(System.DateTime Value1, System.DateTime Value2);

    bool Equals(System.DateTime Value1, System.DateTime Value2);

    bool IsDaylightSavingTime(System.DateTime Value);

    DateTime Parse(string s);

    TimeSpan Subtract(System.DateTime Value, System.DateTime value2);

    DateTime Subtract(System.DateTime Value, TimeSpan value2);

    string ToLongDateString(System.DateTime Value);

    string ToLongTimeString(System.DateTime Value);

    string ToShortDateString(System.DateTime Value);

    string ToShortTimeString(System.DateTime Value);

    string ToString(System.DateTime Value);

    string ToString(System.DateTime Value, string format);

    bool TryParse(string input, out DateTime output);

    DateTime Date(DateTime Value);
}
