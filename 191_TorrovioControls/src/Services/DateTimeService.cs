using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Torrovio.Controls.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    [Service(typeof(IDateTimeService), ServiceType.Bean)]
    public class DateTimeService : IDateTimeService
    {
        // The stamp GetTimeStamp() gives: sortable and usable in a file name.
        const string TIME_STAMP_FORMAT = "yyyyMMddHHmmssfff";

        public enum CompareResult { Before = -1, Equal = 0, After = 1 }

        public DateTime Date(DateTime value) => value.Date;

        public int Day(DateTime value) => value.Day;

        public int DayOfWeek(DateTime value) => (int)value.DayOfWeek;

        public int DayOfYear(DateTime value) => value.DayOfYear;

        public int Hour(DateTime value) => value.Hour;

        public int Millisecond(DateTime value) => value.Millisecond;

        public int Minute(DateTime value) => value.Minute;

        public int Month(DateTime value) => value.Month;

        public DateTime Now() => DateTime.Now;

        public int Second(DateTime value) => value.Second;

        public long Ticks(DateTime value) => value.Ticks;

        public TimeSpan TimeOfDay(DateTime value) => value.TimeOfDay;

        public DateTime Today() => DateTime.Today;

        public DateTime UtcNow() => DateTime.UtcNow;

        public int Year(DateTime value) => value.Year;

        public DateTime Add(DateTime value, TimeSpan time) => value.Add(time);

        public DateTime AddDays(DateTime value, double days) => value.AddDays(days);

        public DateTime AddHours(DateTime value, double hours) => value.AddHours(hours);

        public DateTime AddMilliseconds(DateTime value, double milliseconds) => value.AddMilliseconds(milliseconds);

        public DateTime AddMinutes(DateTime value, double minutes) => value.AddMinutes(minutes);

        public DateTime AddMonths(DateTime value, int months) => value.AddMonths(months);

        public DateTime AddSeconds(DateTime value, double seconds) => value.AddSeconds(seconds);

        public DateTime AddTicks(DateTime value, long ticks) => value.AddTicks(ticks);

        public DateTime AddYears(DateTime value, int years) => value.AddYears(years);

        /// <summary>
        /// Before means date1 is before date2, Equal the same time, After date1 is after date2.
        /// </summary>
        public CompareResult Compare(DateTime date1, DateTime date2)
        {
            int result = date1.CompareTo(date2);
            if (result > 0)
                return CompareResult.After;
            if (result < 0)
                return CompareResult.Before;
            return CompareResult.Equal;
        }

        public int DaysInMonth(int year, int month) => DateTime.DaysInMonth(year, month);

        public bool Equals(DateTime value1, DateTime value2) => value1.Equals(value2);

        public bool IsDaylightSavingTime(DateTime value) => value.IsDaylightSavingTime();

        public bool IsLeapYear(int year) => DateTime.IsLeapYear(year);

        public DateTime Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException(nameof(value));

            return DateTime.Parse(value);
        }

        public DateTime ParseExact(string input, string format, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(input))
                throw new ArgumentNullException(nameof(input));
            if (string.IsNullOrEmpty(format))
                throw new ArgumentNullException(nameof(format));
            if (culture == null)
                throw new ArgumentNullException(nameof(culture));

            return DateTime.ParseExact(input, format, culture);
        }

        public DateTime ParseExact(string input, string format, string culture)
        {
            if (culture == null)
                throw new ArgumentNullException(nameof(culture));

            return ParseExact(input, format, new CultureInfo(culture));
        }

        public TimeSpan Subtract(DateTime value1, DateTime value2) => value1.Subtract(value2);

        public DateTime Subtract(DateTime value1, TimeSpan value2) => value1.Subtract(value2);

        public string ToLongDateString(DateTime value) => value.ToLongDateString();

        public string ToLongTimeString(DateTime value) => value.ToLongTimeString();

        public string ToShortDateString(DateTime value) => value.ToShortDateString();

        public string ToShortTimeString(DateTime value) => value.ToShortTimeString();

        public string ToString(DateTime value) => value.ToString();

        public string ToString(DateTime value, string format) => string.IsNullOrEmpty(format) ? value.ToString() : value.ToString(format);

        public bool TryParse(string value, out DateTime result) => DateTime.TryParse(value, out result);

        public int WeekOfYear(DateTime date, CalendarWeekRule rule, System.DayOfWeek firstDayOfWeek)
            => CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, rule, firstDayOfWeek);

        public string GetTimeStamp() => GetTimeStamp(TIME_STAMP_FORMAT);

        public string GetTimeStamp(string format) => DateTime.Now.ToString(string.IsNullOrEmpty(format) ? TIME_STAMP_FORMAT : format);

        public TimeZoneInfo LocalTimeZone() => TimeZoneInfo.Local;

        public ReadOnlyCollection<TimeZoneInfo> GetTimeZones() => TimeZoneInfo.GetSystemTimeZones();

        public DateTime ConvertTime(DateTime dateTime, TimeZoneInfo destinationTimeZone) => TimeZoneInfo.ConvertTime(dateTime, destinationTimeZone);

        public DateTime ConvertTime(DateTime dateTime, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
            => TimeZoneInfo.ConvertTime(dateTime, sourceTimeZone, destinationTimeZone);

        public DateTime ConvertTime(DateTime dateTime, string destinationTimeZoneId) => ConvertTime(dateTime, FindTimeZone(destinationTimeZoneId));

        public DateTime ConvertTime(DateTime dateTime, string sourceTimeZoneId, string destinationTimeZoneId)
            => ConvertTime(dateTime, FindTimeZone(sourceTimeZoneId), FindTimeZone(destinationTimeZoneId));

        public DateTime ConvertTimeToUtc(DateTime dateTime) => TimeZoneInfo.ConvertTimeToUtc(dateTime);

        public DateTime ConvertTimeToUtc(DateTime dateTime, TimeZoneInfo sourceTimeZone) => TimeZoneInfo.ConvertTimeToUtc(dateTime, sourceTimeZone);

        public DateTime ConvertTimeFromUtc(DateTime dateTime) => TimeZoneInfo.ConvertTimeFromUtc(dateTime, TimeZoneInfo.Local);

        public DateTime ConvertTimeFromUtc(DateTime dateTime, TimeZoneInfo destinationTimeZone) => TimeZoneInfo.ConvertTimeFromUtc(dateTime, destinationTimeZone);

        public TimeZoneInfo FindTimeZone(string id) => TimeZoneInfo.FindSystemTimeZoneById(id);

        public DateTime FromExcelDate(double value) => DateTime.FromOADate(value);

        public string TimeZoneToString(TimeZoneInfo timeZoneInfo) => timeZoneInfo?.ToString();

        public double ToExcelDate(DateTime dateValue) => dateValue.ToExcelDate();

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC; a local or unspecified time counts as local time.
        /// </summary>
        public long DateTimeToUnixTimestampMilliseconds(DateTime dateTime) => new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeMilliseconds();

        /// <summary>
        /// The UTC time that lies the given milliseconds after 1970-01-01 UTC.
        /// </summary>
        public DateTime UnixTimestampToDateTimeMilliseconds(long unixTimestamp) => DateTimeOffset.FromUnixTimeMilliseconds(unixTimestamp).UtcDateTime;

        public string DateTimeToIso8601(DateTime dateTime) => dateTime.ToString("o", CultureInfo.InvariantCulture);

        public DateTime DateTimeFromIso8601(string iso8601) => DateTime.Parse(iso8601, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }
}
