/*
 * Routes date and time work through one service: reading parts of a DateTime, arithmetic,
 * comparison, parsing and formatting, time-zone conversion, and conversion to and from spreadsheet
 * serial dates, Unix millisecond timestamps and ISO 8601 text. DateTime is a value type, so every
 * method that changes a date returns a new value and leaves the argument as it was. Now, Today,
 * UtcNow and both GetTimeStamp forms take no date argument and read the current time, so callers
 * that go through this interface instead of DateTime can have that time supplied by another
 * implementation.
 */
using System;
using System.Collections.ObjectModel;

namespace Torrovio.Controls.Services;

public interface IDateTimeService
{
    DateTime Date(DateTime value);

    int Day(DateTime value);

    int DayOfWeek(DateTime value);

    int DayOfYear(DateTime value);

    int Hour(DateTime value);

    int Millisecond(DateTime value);

    int Minute(DateTime value);

    int Month(DateTime value);

    DateTime Now();

    int Second(DateTime value);

    long Ticks(DateTime value);

    TimeSpan TimeOfDay(DateTime value);

    DateTime Today();

    DateTime UtcNow();

    int Year(DateTime value);

    DateTime Add(DateTime value, TimeSpan time);

    DateTime AddDays(DateTime value, double days);

    DateTime AddHours(DateTime value, double hours);

    DateTime AddMilliseconds(DateTime value, double milliseconds);

    DateTime AddMinutes(DateTime value, double minutes);

    DateTime AddMonths(DateTime value, int months);

    DateTime AddSeconds(DateTime value, double seconds);

    DateTime AddTicks(DateTime value, long ticks);

    DateTime AddYears(DateTime value, int years);

    /// <summary>
    /// The result type is nested in the DateTimeService class, so this interface and every caller
    /// of Compare depend on that concrete class.
    /// </summary>
    DateTimeService.CompareResult Compare(DateTime date1, DateTime date2);

    int DaysInMonth(int year, int month);

    /// <summary>
    /// This two-argument Equals does not override object.Equals, and the ToString overloads below
    /// do not override object.ToString; they are separate members that take the DateTime to act on
    /// as their first argument.
    /// </summary>
    bool Equals(DateTime value1, DateTime value2);

    bool IsDaylightSavingTime(DateTime value);

    bool IsLeapYear(int year);

    DateTime Parse(string value);

    /// <summary>
    /// The culture is given either as a CultureInfo or as a culture name string; the two overloads
    /// are otherwise the same.
    /// </summary>
    DateTime ParseExact(string input, string format, System.Globalization.CultureInfo culture);

    DateTime ParseExact(string input, string format, string culture);

    TimeSpan Subtract(DateTime value1, DateTime value2);

    DateTime Subtract(DateTime value1, TimeSpan value2);

    string ToLongDateString(DateTime value);

    string ToLongTimeString(DateTime value);

    string ToShortDateString(DateTime value);

    string ToShortTimeString(DateTime value);

    string ToString(DateTime value);

    string ToString(DateTime value, string format);

    bool TryParse(string value, out DateTime result);

    /// <summary>
    /// The caller picks both the week-numbering rule and the first weekday, so the same date can
    /// get a different week number under different settings.
    /// </summary>
    int WeekOfYear(DateTime date, System.Globalization.CalendarWeekRule rule, System.DayOfWeek firstDayOfWeek);

    string GetTimeStamp();

    string GetTimeStamp(string format);

    TimeZoneInfo LocalTimeZone();

    ReadOnlyCollection<TimeZoneInfo> GetTimeZones();

    /// <summary>
    /// Zones are given either as TimeZoneInfo objects or as id strings, such as the ids
    /// FindTimeZone takes; the overloads with one zone name only the destination.
    /// </summary>
    DateTime ConvertTime(DateTime dateTime, TimeZoneInfo destinationTimeZone);

    DateTime ConvertTime(DateTime dateTime, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone);

    DateTime ConvertTime(DateTime dateTime, string destinationTimeZoneId);

    DateTime ConvertTime(DateTime dateTime, string sourceTimeZoneId, string destinationTimeZoneId);

    DateTime ConvertTimeToUtc(DateTime dateTime);

    DateTime ConvertTimeToUtc(DateTime dateTime, TimeZoneInfo sourceTimeZone);

    DateTime ConvertTimeFromUtc(DateTime dateTime);

    DateTime ConvertTimeFromUtc(DateTime dateTime, TimeZoneInfo destinationTimeZone);

    TimeZoneInfo FindTimeZone(string id);

    /// <summary>
    /// Spreadsheet dates travel as double serial day numbers, with the fractional part holding the
    /// time of day.
    /// </summary>
    DateTime FromExcelDate(double value);

    string TimeZoneToString(TimeZoneInfo timeZoneInfo);

    double ToExcelDate(DateTime dateValue);

    /// <summary>
    /// Unix timestamps here count milliseconds, not seconds, so a time one second after the epoch
    /// is 1000.
    /// </summary>
    long DateTimeToUnixTimestampMilliseconds(DateTime dateTime);

    DateTime UnixTimestampToDateTimeMilliseconds(long unixTimestamp);

    /// <summary>
    /// Text produced by DateTimeToIso8601 is the kind of input that DateTimeFromIso8601 reads, so
    /// the two methods form a round trip.
    /// </summary>
    string DateTimeToIso8601(DateTime dateTime);

    DateTime DateTimeFromIso8601(string iso8601);
}
