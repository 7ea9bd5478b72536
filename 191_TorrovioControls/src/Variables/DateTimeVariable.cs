/*
 * Keeps one DateTime in a connectable variable and guards every read and write with mValueLock,
 * the lock object it shares with BaseVariable<DateTime>. The read-only properties return parts of
 * the stored value. The Add, Parse, Now, Today, UtcNow and FromExcelDate methods assign Value
 * while holding the lock and then return mValue, so the caller gets exactly the value that was
 * just written. CompareTo, Equals, Subtract(DateTime), the string formatters and WeekOfYear only
 * read. Calls need no particular order, and a new instance starts at midnight of the current local
 * day.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using Torrovio.Controls.Extensions;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Serialization;

namespace Torrovio.Controls.Variables
{
    /// <summary>
    /// Designer variable for date and time values. The attributes name Value as both its default
    /// connectable member and its starting member. ToolboxItem(false) and Browsable(false) keep the
    /// type out of the toolbox and the property grid.
    /// </summary>
    [
    ToolboxBitmap(typeof(DateTimeVariable), "ConnectableVariable.ico"),
    ToolboxItem(false),
    ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require),
    DesignName("DateTime"),
    DefaultConnectableMember(nameof(Value), System.Reflection.MemberTypes.Property),
    StartingMember(nameof(Value), System.Reflection.MemberTypes.Property),
    Scope(ConnectableScope.Local),
    Browsable(false)
    ]
    public class DateTimeVariable : BaseVariable<DateTime>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DateTimeVariable class.
        /// </summary>
        public DateTimeVariable()
            : base()
        {
            // Starts from DateTime.Today (the current local date at 00:00:00, Kind Local) instead
            // of DateTime's default. Writing mValue directly during construction skips the Value
            // setter.
            mValue = DateTime.Today;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Three-way result of CompareTo. The numeric values follow the sign convention of
        /// DateTime.CompareTo, so a result cast to int can be tested against zero.
        /// </summary>
        public enum CompareResult
        {
            /// <summary>
            /// The evaluated date/time is before the base date/time.
            /// </summary>
            Before = -1,

            /// <summary>
            /// The evaluated date/time is equal to the base date/time.
            /// </summary>
            Equal = 0,

            /// <summary>
            /// The evaluated date/time is after the base date/time.
            /// </summary>
            After = 1
        }

        /// <summary>
        /// Gets the date portion of the variable with the time value set to 12:00:00 midnight (00:00:00).
        /// </summary>
        [
        Description("The date portion of the variable with the time value set to 12:00:00 midnight (00:00:00)."),
        Encryption
        ]
        public DateTime Date
        {
            get
            {
                // Read under mValueLock like every accessor in this class. A DateTime is a 64-bit
                // struct, so an unlocked read in a 32-bit process could see half of a concurrent
                // write.
                lock (mValueLock)
                {
                    // Keeps the Kind of the stored value and zeroes only the time part, so a
                    // stored 14:30 becomes 00:00 of the same day.
                    return mValue.Date;
                }
            }
        }

        /// <summary>
        /// Gets the day portion of the variable, expressed as a value between 1 and 31.
        /// </summary>
        [
        Description("The day portion of the variable, expressed as a value between 1 and 31."),
        Encryption
        ]
        public int Day
        {
            get
            {
                lock (mValueLock)
                {
                    // Day of the month exactly as stored, with no time zone conversion, so the
                    // same instant can report a different day as Local and as Utc.
                    return mValue.Day;
                }
            }
        }

        /// <summary>
        /// Gets the day of the week of the variable, an integer that indicates the day of the
        /// week ranging from zero (Sunday) to six (Saturday).
        /// </summary>
        [
        Description("The day of the week of the variable, an integer that indicates the day of the week ranging from zero (Sunday) to six (Saturday)."),
        Encryption
        ]
        public int DayOfWeek
        {
            get
            {
                lock (mValueLock)
                {
                    // Casts System.DayOfWeek to int, so Sunday is 0 and Saturday is 6, following
                    // the enum's own numbering.
                    return (int) mValue.DayOfWeek;
                }
            }
        }

        /// <summary>
        /// Gets the day of the year of the variable, expressed as a value between 1 and 366.
        /// </summary>
        [
        Description("The day of the year of the variable, expressed as a value between 1 and 366."),
        Encryption
        ]
        public int DayOfYear
        {
            get
            {
                lock (mValueLock)
                {
                    // Counts from 1 on the first day of the year and reaches 366 only in a leap
                    // year, which IsLeapYear reports.
                    return mValue.DayOfYear;
                }
            }
        }

        /// <summary>
        /// Gets the hour portion of the variable, expressed as a value between 0 and 23.
        /// </summary>
        [
        Description("The hour portion of the variable, expressed as a value between 0 and 23."),
        Encryption
        ]
        public int Hour
        {
            get
            {
                lock (mValueLock)
                {
                    // Hour exactly as stored. A value set by UtcNow reports the UTC hour, not the
                    // local one.
                    return mValue.Hour;
                }
            }
        }

        /// <summary>
        /// Gets the milliseconds portion of the variable, expressed as a value between 0 and 999.
        /// </summary>
        [
        Description("The milliseconds portion of the variable, expressed as a value between 0 and 999."),
        Encryption
        ]
        public int Millisecond
        {
            get
            {
                lock (mValueLock)
                {
                    // Returns only the whole milliseconds. Ticks below one millisecond are
                    // dropped, so two values can differ while every component property here still
                    // matches.
                    return mValue.Millisecond;
                }
            }
        }

        /// <summary>
        /// Gets the minute portion of the variable, expressed as a value between 0 and 59.
        /// </summary>
        [
        Description("The minute portion of the variable, expressed as a value between 0 and 59."),
        Encryption
        ]
        public int Minute
        {
            get
            {
                lock (mValueLock)
                {
                    return mValue.Minute;
                }
            }
        }

        /// <summary>
        /// Gets the month portion of the variable, expressed as a value between 1 and 12.
        /// </summary>
        [
        Description("The month portion of the variable, expressed as a value between 1 and 12."),
        Encryption
        ]
        public int Month
        {
            get
            {
                lock (mValueLock)
                {
                    // Month number from 1 to 12. Together with Day and Year it describes the date
                    // without its time.
                    return mValue.Month;
                }
            }
        }

        /// <summary>
        /// Gets the seconds portion of the variable, between 0 and 59.
        /// </summary>
        [
        Description("The seconds portion of the variable, between 0 and 59."),
        Encryption
        ]
        public int Second
        {
            get
            {
                lock (mValueLock)
                {
                    return mValue.Second;
                }
            }
        }

        /// <summary>
        /// Gets the number of ticks that represent the date and time.
        /// </summary>
        [
        Description("The number of ticks that represent the date and time."),
        Encryption
        ]
        public long Ticks
        {
            get
            {
                lock (mValueLock)
                {
                    // Counts 100-nanosecond intervals since DateTime.MinValue, the finest view of
                    // the value. CompareTo and Equals also compare by ticks and ignore Kind.
                    return mValue.Ticks;
                }
            }
        }

        /// <summary>
        /// Gets the year portion of the variable, between 1 and 9999.
        /// </summary>
        [
        Description("The year portion of the variable, between 1 and 9999."),
        Encryption
        ]
        public int Year
        {
            get
            {
                lock (mValueLock)
                {
                    // Year exactly as stored, always within DateTime's range of 1 to 9999.
                    return mValue.Year;
                }
            }
        }

        /// <summary>
        /// Get a value indicating whether the variable represents daylight savings time.
        /// </summary>
        [
        Description("True if the specified DateTime value is within the Daylight saving time range for the local time zone; otherwise false."),
        Encryption
        ]
        public bool IsDaylightSavingTime
        {
            get
            {
                lock (mValueLock)
                {
                    // Uses the local time zone's rules. A value whose Kind is Utc, such as one set
                    // by UtcNow, always reports false.
                    return mValue.IsDaylightSavingTime();
                }
            }
        }

        /// <summary>
        /// Get a value indicating whether the variable repsents a leap year.
        /// </summary>
        [
        Description("True if year is a leap year; otherwise false."),
        Encryption
        ]
        public bool IsLeapYear
        {
            get
            {
                lock (mValueLock)
                {
                    // Uses only the year: years divisible by 4 are leap years, except century
                    // years that are not divisible by 400.
                    return DateTime.IsLeapYear(mValue.Year);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add a number of hours, minutes, and seconds to the stored value.
        /// </summary>
        /// <param name="time"></param>
        public DateTime Add(TimeSpan time)
        {
            lock (mValueLock)
            {
                // Assigning Value instead of mValue sends the new value through the property
                // setter. If that setter also locks mValueLock, this does not deadlock, because
                // the lock is reentrant for the thread that already holds it.
                Value = mValue.Add(time);
                // Returned while the lock is still held, so no other thread that locks mValueLock
                // can store a different value between the write and this read.
                return mValue;
            }
        }

        /// <summary>
        /// Add a number of days to the stored value.
        /// </summary>
        /// <param name="days"></param>
        public DateTime AddDays(double days)
        {
            lock (mValueLock)
            {
                // Fractional days are accepted: 1.5 adds 36 hours, and a negative count moves the
                // value back.
                Value = mValue.AddDays(days);
                return mValue;
            }
        }

        /// <summary>
        /// Add a number of hours to the stored value.
        /// </summary>
        /// <param name="hours"></param>
        public DateTime AddHours(double hours)
        {
            lock (mValueLock)
            {
                // If the result would fall outside the DateTime range, this throws
                // ArgumentOutOfRangeException before the assignment, so Value keeps its old value.
                // The same holds for every Add method here.
                Value = mValue.AddHours(hours);
                return mValue;
            }
        }

        /// <summary>
        /// Add a number of milliseconds to the stored value.
        /// </summary>
        /// <param name="milliseconds"></param>
        public DateTime AddMilliseconds(double milliseconds)
        {
            lock (mValueLock)
            {
                Value = mValue.AddMilliseconds(milliseconds);
                return mValue;
            }
        }

        /// <summary>
        /// Add a number of minutes to the stored value.
        /// </summary>
        /// <param name="minutes"></param>
        public DateTime AddMinutes(double minutes)
        {
            lock (mValueLock)
            {
                // Passing 90 moves 10:00 to 11:30. A result past midnight moves the date forward.
                Value = mValue.AddMinutes(minutes);
                return mValue;
            }
        }

        /// <summary>
        /// Add a number of months to the stored value.
        /// </summary>
        /// <param name="months"></param>
        public DateTime AddMonths(int months)
        {
            lock (mValueLock)
            {
                // Adds whole months and keeps the time of day. If the target month is shorter, the
                // day is clamped to its last day, so adding 1 to the 31st lands on the 30th when
                // the next month has 30 days.
                Value = mValue.AddMonths(months);
                return mValue;
            }
        }

        /// <summary>
        /// Add a number of seconds to the stored value.
        /// </summary>
        /// <param name="seconds"></param>
        public DateTime AddSeconds(double seconds)
        {
            lock (mValueLock)
            {
                Value = mValue.AddSeconds(seconds);
                return mValue;
            }
        }

        /// <summary>
        /// Add a number of ticks to the stored value.
        /// </summary>
        /// <param name="ticks"></param>
        public DateTime AddTicks(long ticks)
        {
            lock (mValueLock)
            {
                // One tick is 100 nanoseconds, so 10,000,000 ticks add exactly one second.
                Value = mValue.AddTicks(ticks);
                return mValue;
            }
        }

        /// <summary>
        /// Compare the stored date/time to the param date/time.
        /// </summary>
        /// <param name="dateToCompare"></param>
        /// <remarks>This method will return the result of the comparison of 
        /// the variable's value (V) to the supplied dateToCompare (Z):<br/><br/>
        /// Before means V is before Z<br/>
        /// Equal means V is equal to Z<br/>
        /// After means V is after Z<br/>
        /// </remarks>
        public CompareResult CompareTo(DateTime dateToCompare)
        {
            lock (mValueLock)
            {
                // DateTime.CompareTo compares tick counts only. A Local value and a Utc value with
                // the same ticks therefore compare as Equal, even though they name different
                // instants.
                int result = mValue.CompareTo(dateToCompare);
                // Maps by sign rather than casting, so any positive or negative result from
                // CompareTo becomes After or Before.
                if (result > 0)
                {
                    return CompareResult.After;
                }
                else if (result < 0)
                {
                    return CompareResult.Before;
                }
                else
                {
                    return CompareResult.Equal;
                }
            }
        }

        /// <summary>
        /// Get a value indicating whether the stored value matches the specified DateTime.
        /// </summary>
        /// <param name="dateTime"></param>
        public bool Equals(DateTime dateTime)
        {
            lock (mValueLock)
            {
                // Follows the same tick rule as CompareTo and ignores Kind, so it is true exactly
                // when CompareTo returns Equal.
                return mValue.Equals(dateTime);
            }
        }

        /// <summary>
        /// Converts a timestamp represent in excel to a DateTime struct and sets the value.
        /// </summary>
        /// <param name="value"></param>
        public DateTime FromExcelDate(double value)
        {
            lock (mValueLock)
            {
                // DateTime.FromOADate reads the whole part as days and the fraction as the time of
                // day, so a fraction of .25 gives 06:00 and .5 gives noon. The result has Kind
                // Unspecified. Out-of-range input throws ArgumentException before Value is
                // touched.
                Value = DateTime.FromOADate(value);
                return mValue;
            }
        }

        /// <summary>
        /// Set the value of the variable to the current date and time on this computer, expressed as the local time.
        /// </summary>
        public DateTime Now()
        {
            lock (mValueLock)
            {
                // Stores local time with Kind Local. Today and UtcNow are the other ways to stamp
                // the current moment.
                Value = DateTime.Now;
                return mValue;
            }
        }

        /// <summary>
        /// Replaces the value by parsing input with DateTime.Parse under the current thread
        /// culture. Null or empty input throws ArgumentNullException, and text that does not parse
        /// throws FormatException. In both cases Value stays unchanged.
        /// </summary>
        public DateTime Parse(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentNullException("input");
            }

            lock (mValueLock)
            {
                Value = DateTime.Parse(input);
                return mValue;
            }
        }

        /// <summary>
        /// Input must match format exactly, using the given culture's month names and separators.
        /// For example, format dd.MM.yyyy accepts only day, month and year joined by dots. A
        /// mismatch throws FormatException before Value is assigned.
        /// </summary>
        public DateTime ParseExact(string input, string format, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentNullException("input");
            }

            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentNullException("format");
            }

            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            lock (mValueLock)
            {
                Value = DateTime.ParseExact(input, format, culture);
                return mValue;
            }
        }

        /// <summary>
        /// Works like the CultureInfo overload but builds the culture from its name, such as
        /// "en-US". An unknown name makes the CultureInfo constructor throw
        /// CultureNotFoundException.
        /// </summary>
        public DateTime ParseExact(string input, string format, string culture)
        {
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentNullException("input");
            }

            if (string.IsNullOrEmpty(format))
            {
                throw new ArgumentNullException("format");
            }

            if (culture == null)
            {
                throw new ArgumentNullException("culture");
            }

            lock (mValueLock)
            {
                // The culture object is created on every call and is not kept afterwards.
                CultureInfo c = new CultureInfo(culture);
                Value = DateTime.ParseExact(input, format, c);
                return mValue;
            }
        }

        /// <summary>
        /// Subtract a date/time from the stored value.
        /// </summary>
        /// <param name="value"></param>
        public TimeSpan Subtract(DateTime value)
        {
            lock (mValueLock)
            {
                // Only reads: it returns the difference and leaves the stored value unchanged,
                // unlike the TimeSpan overload. The result is negative when value is later, so
                // 10:00 minus 12:00 gives -02:00:00. Kind is ignored.
                return mValue.Subtract(value);
            }
        }

        /// <summary>
        /// Subtract a timespan from the stored value.
        /// </summary>
        /// <param name="value"></param>
        public DateTime Subtract(TimeSpan value)
        {
            lock (mValueLock)
            {
                // Moves the stored value back by the span and stores the result, so
                // Subtract(TimeSpan.FromHours(2)) has the same effect as AddHours(-2).
                Value = mValue.Subtract(value);
                return mValue;
            }
        }

        /// <summary>
        /// Set the value of the variable to the current day and the time set to midnight, expressed as the local time.
        /// </summary>
        public DateTime Today()
        {
            lock (mValueLock)
            {
                // Midnight of the current local date, the same value the constructor starts from.
                Value = DateTime.Today;
                return mValue;
            }
        }

        /// <summary>
        /// Convert the value of the stored value to its equivalent string representation.
        /// </summary>
        /// <returns></returns>
        public string ToLongDateString()
        {
            lock (mValueLock)
            {
                // Uses the current culture's long date pattern, so the text depends on the thread
                // culture.
                return mValue.ToLongDateString();
            }
        }

        /// <summary>
        /// Convert the value of the stored value to its equivalent long time string representation.
        /// </summary>
        /// <returns></returns>
        public string ToLongTimeString()
        {
            lock (mValueLock)
            {
                // Uses the current culture's long time pattern, which usually includes seconds.
                return mValue.ToLongTimeString();
            }
        }

        /// <summary>
        /// Convert the value of the stored value to its equivalent short date string representation.
        /// </summary>
        /// <returns></returns>
        public string ToShortDateString()
        {
            lock (mValueLock)
            {
                // Uses the current culture's short date pattern.
                return mValue.ToShortDateString();
            }
        }

        /// <summary>
        /// Convert the value of the stored value to its equivalent short time string representation.
        /// </summary>
        /// <returns></returns>
        public string ToShortTimeString()
        {
            lock (mValueLock)
            {
                // Uses the current culture's short time pattern, which usually leaves out seconds.
                return mValue.ToShortTimeString();
            }
        }

        /// <summary>
        /// Convert the value of the stored value to its equivalent string representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            lock (mValueLock)
            {
                // Uses the general "G" format of the current culture: the short date followed by
                // the long time.
                return mValue.ToString();
            }
        }

        /// <summary>
        /// Convert the value of the stored value to its equivalent string representation using
        /// the specified format.
        /// </summary>
        /// <returns></returns>
        public string ToString(string format)
        {
            lock (mValueLock)
            {
                // A null or empty format falls back to the parameterless DateTime.ToString, so the
                // text matches ToString().
                if (string.IsNullOrEmpty(format))
                {
                    return mValue.ToString();
                }

                // Custom patterns such as HH:mm are accepted. An unknown single-letter standard
                // format throws FormatException.
                return mValue.ToString(format);
            }
        }

        /// <summary>
        /// Converts the value to its equivalent excel double representation.
        /// </summary>
        /// <returns></returns>
        public double ToExcelDate()
        {
            lock (mValueLock)
            {
                // Calls the ToExcelDate extension inside the lock, so the stored value cannot
                // change during the conversion.
                return mValue.ToExcelDate();
            }
        }

        /// <summary>
        /// Non-throwing form of Parse. On success the parsed value is stored and also returned
        /// through output. On failure Value is untouched and output holds the default DateTime.
        /// Null or empty input returns false without taking the lock.
        /// </summary>
        public bool TryParse(string input, out DateTime output)
        {
            if (string.IsNullOrEmpty(input))
            {
                output = default(DateTime);
                return false;
            }

            lock (mValueLock)
            {
                if (DateTime.TryParse(input, out output))
                {
                    Value = output;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Set the to the current date and time on this computer, expressed as the international coordinated time (UTC)
        /// </summary>
        public DateTime UtcNow()
        {
            lock (mValueLock)
            {
                // Stores Kind Utc. That makes IsDaylightSavingTime report false, but it does not
                // affect CompareTo or Equals, which compare only ticks.
                Value = DateTime.UtcNow;
                return mValue;
            }
        }

        /// <summary>
        /// Gets the week of the year that includes the date in the value.
        /// </summary>
        /// <param name="rule">
        /// An enumeration that defines what calendar week is the first week of the year.
        /// </param>
        /// <param name="firstDayOfWeek">
        /// An enumeration that identifies what day of the week is considered the first day of the week.
        /// </param>
        public int WeekOfYear(CalendarWeekRule rule, DayOfWeek firstDayOfWeek)
        {
            // The invariant culture's calendar is Gregorian, so the week number does not depend on
            // the thread culture. Only rule and firstDayOfWeek change it. The calendar is fetched
            // outside the lock because it does not depend on the stored value.
            var calendar = CultureInfo.InvariantCulture.Calendar;
            lock (mValueLock)
            {
                // With CalendarWeekRule.FirstDay, the week containing the first day of the year is
                // week 1, so that day always returns 1. With FirstFullWeek or FirstFourDayWeek,
                // the first days of a year can belong to the previous year's last week and return
                // 52 or 53.
                return calendar.GetWeekOfYear(
                           mValue,
                           rule,
                           firstDayOfWeek);
            }
        }

        #endregion
    }
}
