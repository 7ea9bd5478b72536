using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.Extensions
{
	/// <summary>
	/// Class DateTimeExtension.
	/// </summary>
	public static class DateTimeExtension
	{
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is a helper class.")]
		public static string[] ExtendTypes => new[] { "System.DateTime" };

		[Description("Adds the number of working days.")]
		public static DateTime AddWorkDays(this DateTime dateValue, int days)
		{
			// A step taken from a Friday or a Saturday is not counted, because days grows by one.
			// Counted days therefore never land on Saturday or Sunday. Example: Thursday plus 2
			// counts Friday and then Monday. Zero or negative days return the input unchanged. The
			// time of day is kept.
			for (int i = 0; i < days; i++) {
				if (dateValue.DayOfWeek == DayOfWeek.Friday
					|| dateValue.DayOfWeek == DayOfWeek.Saturday) {
					dateValue = dateValue.AddDays(1);
					days++;
				} else {
					dateValue = dateValue.AddDays(1);
				}
			}
			return dateValue;
		}

		/// <summary>
		/// Determines whether or not the value is between the min and max value.
		/// </summary>
		/// <param name="dateValue"></param>
		/// <param name="minValue"></param>
		/// <param name="maxValue"></param>
		/// <returns></returns>
		[Description("Checks to see if the value is between the minValue and maxValue.")]
		public static bool Between(this DateTime dateValue, DateTime minValue, DateTime maxValue)
		{
			// Both ends are inclusive. Reversed bounds throw here, whereas the numeric Between
			// methods return false.
			if (minValue.CompareTo(maxValue) > 0)
				throw new ArgumentOutOfRangeException(nameof(maxValue) + " cannot be less than " + nameof(minValue) + ".");

			return dateValue.CompareTo(minValue) >= 0 && dateValue.CompareTo(maxValue) <= 0;
		}

		/// <summary>
		/// Returns an array of all dates from this date through the value passed.
		/// </summary>
		/// <param name="fromDate"></param>
		/// <param name="toDate"></param>
		/// <returns></returns>
		[Description("Gets an array of DateTime values between variable date and toDate.")]
		public static DateTime[] GetDatesArray(this DateTime fromDate, DateTime toDate)
		{
			if (fromDate.CompareTo(toDate) > 0)
				throw new ArgumentOutOfRangeException(nameof(toDate) + " cannot be less than " + nameof(fromDate) + ".");

			// Days drops any partial day, and every entry keeps fromDate's time. Example: Jan 1
			// 10:00 to Jan 3 09:00 is 1 day 23 hours, which gives 2 entries, Jan 1 and Jan 2, both
			// at 10:00. Equal dates give one entry.
			int numDays = (toDate - fromDate).Days + 1;
			var dateList = new DateTime[numDays];
			var i = 0;
			while (i < numDays) {
				// The index is evaluated before i++, so slot i holds fromDate plus i days.
				dateList[i] = fromDate.AddDays(i++);
			}
			return dateList;
		}

		/// <summary>
		/// Returns a new Date for the last millisecond of the Date in this instance with the time "23:59:59:999".
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns a DateTime with the time set to \"23:59:59:999\".")]
		public static DateTime EndOfDay(this DateTime dateValue)
		{
			// The rebuilt date has DateTimeKind.Unspecified whatever the input kind, and the other
			// Start and End methods behave the same way. For 31 Dec 9999 the extra day is out of
			// range and throws.
			var newDate = new DateTime(dateValue.Year, dateValue.Month, dateValue.Day).AddDays(1);
			// Subtract 1 millisecond from next day to get the end of the day.
			return newDate.Subtract(new TimeSpan(0, 0, 0, 0, 1));
		}

		/// <summary>
		/// Returns a new Date for the last day of the month with the time "23:59:59:999".
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns a DateTime of the last day of the month with the time set to \"23:59:59:999\".")]
		public static DateTime EndOfMonth(this DateTime dateValue)
		{
			// Going through the first of the next month handles months of 28 to 31 days without a
			// length table.
			var newDate = new DateTime(dateValue.Year, dateValue.Month, 1).AddMonths(1);
			// Subtract 1 millisecond from next month to get the end of the current month.
			return newDate.Subtract(new TimeSpan(0, 0, 0, 0, 1));
		}

		/// <summary>
		/// Returns a new Date for the last day of the week with the time "23:59:59:999".
		/// Using Sunday for the first day of week.
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns a DateTime of the last day of the week with the time set to \"23:59:59:999\", using Sunday as the first day of week.")]
		public static DateTime EndOfWeek(this DateTime dateValue) => EndOfWeek(dateValue, DayOfWeek.Sunday);

		/// <summary>
		/// Returns a new Date for the last day of the week with the time "23:59:59:999".
		/// </summary>
		/// <param name="dateValue"></param>
		/// <param name="startDayOfWeek"></param>
		/// <returns></returns>
		[Description("Returns a DateTime of the last day of the week with the time set to \"23:59:59:999\".")]
		public static DateTime EndOfWeek(this DateTime dateValue, DayOfWeek startDayOfWeek)
		{
			// The result is the last millisecond before the next startDayOfWeek. Example with a
			// Sunday start: a Wednesday gives 0 - 3 = -3, plus 7 is 4 days to Sunday, and minus 1
			// ms is Saturday 23:59:59.999.
			var newDate = new DateTime(dateValue.Year, dateValue.Month, dateValue.Day);
			if (newDate.DayOfWeek != startDayOfWeek) {
				//The difference between the start day of week and the date passed.
				int daysUntilStartDayOfWeek = startDayOfWeek - newDate.DayOfWeek;
				if (startDayOfWeek < newDate.DayOfWeek) {
					//add 7 (1 week) to make sure we are going forward in time not backwards
					return newDate.AddDays(daysUntilStartDayOfWeek + 7).AddMilliseconds(-1);
				}
				// Here the start day comes later in the enumeration, so the difference is already
				// positive. Example: with a Monday start, a Sunday gives 1 day, and minus 1 ms is
				// the end of that Sunday.
				return newDate.AddDays(daysUntilStartDayOfWeek).AddMilliseconds(-1);
			}
			// On the start day itself the week runs six more days, so the result is 7 days ahead
			// minus 1 ms.
			return newDate.AddDays(7).AddMilliseconds(-1);
		}

		/// <summary>
		/// Returns a new Date for the last day of the year with the time "23:59:59:999".
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns a DateTime of the last day of the year with the time set to \"23:59:59:999\".")]
		public static DateTime EndOfYear(this DateTime dateValue)
		{
			var newDate = new DateTime(dateValue.Year, 1, 1).AddYears(1);
			// Subtract 1 millisecond from next year to get the end of the current year.
			return newDate.Subtract(new TimeSpan(0, 0, 0, 0, 1));
		}

		/// <summary>
		/// Returns a <see cref="DateTime"/>
		/// </summary>
		/// <param name="dateValue"></param>
		/// <param name="dayOfWeek"></param>
		/// <returns></returns>
		[Description("Returns the next date that corresponds to the dayOfWeek requested.")]
		public static DateTime Next(this DateTime dateValue, DayOfWeek dayOfWeek)
		{
			// The result is always 1 to 7 days ahead, never the same day, and the time of day is
			// kept. Example: Wednesday to Monday is 1 - 3 = -2, plus 7 = 5 days.
			int daysToDayOfWeek = dayOfWeek - dateValue.DayOfWeek;
			if (daysToDayOfWeek <= 0) {
				daysToDayOfWeek += 7;
			}
			return dateValue.AddDays(daysToDayOfWeek);
		}

		/// <summary>
		/// Returns a <see cref="DateTime"/>
		/// </summary>
		/// <param name="dateValue"></param>
		/// <param name="dayOfWeek"></param>
		/// <returns></returns>
		[Description("Returns the previous date that corresponds to the dayOfWeek requested.")]
		public static DateTime Previous(this DateTime dateValue, DayOfWeek dayOfWeek)
		{
			// The result is always 1 to 7 days back, never the same day. Example: Wednesday to
			// Friday is 5 - 3 = 2, minus 7 = -5 days.
			int daysToDayOfWeek = dayOfWeek - dateValue.DayOfWeek;
			if (daysToDayOfWeek >= 0) {
				daysToDayOfWeek -= 7;
			}
			return dateValue.AddDays(daysToDayOfWeek);
		}

		/// <summary>
		/// Returns a new Date for the first minute of the Date in this instance with the duration of "0:0:0:0".
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns a DateTime with the time set to \"00:00:00:000\".")]
		public static DateTime StartOfDay(this DateTime dateValue) => new DateTime(dateValue.Year, dateValue.Month, dateValue.Day);

		/// <summary>
		/// Returns a new Date for the first day of the month with the duration of "00:00:00:000".
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns a DateTime of the first day of the month with the time set to \"00:00:00:000\".")]
		public static DateTime StartOfMonth(this DateTime dateValue) => new DateTime(dateValue.Year, dateValue.Month, 1);

		/// <summary>
		/// Returns a new Date for the first day of the week with the duration of "00:00:00:000".
		/// Using Sunday for the first day of week.
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns a DateTime of the first day of the week with the time set to \"00:00:00:000\", using Sunday as the first day of week.")]
		public static DateTime StartOfWeek(this DateTime dateValue) => StartOfWeek(dateValue, DayOfWeek.Sunday);

		/// <summary>
		/// Returns a new Date for the first day of the week with the duration of "00:00:00:000".
		/// </summary>
		/// <param name="dateValue"></param>
		/// <param name="startDayOfWeek"></param>
		/// <returns></returns>
		[Description("Returns a DateTime of the first day of the week with the time set to \"00:00:00:000\".")]
		public static DateTime StartOfWeek(this DateTime dateValue, DayOfWeek startDayOfWeek)
		{
			var newDate = new DateTime(dateValue.Year, dateValue.Month, dateValue.Day);
			if (newDate.DayOfWeek != startDayOfWeek) {
				//The difference between the start day of week and the date passed.
				var daysUntilStartDayOfWeek = startDayOfWeek - newDate.DayOfWeek;
				// The equal case is handled above, so this branch gets a negative difference.
				// Otherwise the difference points forward. Example with a Monday start: a Sunday
				// gives 1 - 0 = 1, and -7 + 1 = -6 days back to Monday.
				if (startDayOfWeek <= newDate.DayOfWeek) {
					return newDate.AddDays(daysUntilStartDayOfWeek);
				} else {
					//Minus 7 (1 week) to make sure we are going backwards in time not forwards.
					return newDate.AddDays(-7 + daysUntilStartDayOfWeek);
				}
			} else {
				return newDate;
			}
		}

		/// <summary>
		/// Returns a new Date for the first day of the year with the duration of "00:00:00:000".
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns a DateTime of the first day of the year with the time set to \"00:00:00:000\".")]
		public static DateTime StartOfYear(this DateTime dateValue) => new DateTime(dateValue.Year, 1, 1);

		/// <summary>
		/// Returns an equivalent OLE Automation (Excel) date.
		/// </summary>
		/// <param name="dateValue"></param>
		/// <returns></returns>
		[Description("Returns an equivalent OLE Automation (Excel) date that corresponds to the Datetime value requested.")]
		public static double ToExcelDate(this DateTime dateValue) => dateValue.ToOADate();
	}
}
