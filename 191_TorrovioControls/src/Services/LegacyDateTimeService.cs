/*
 * Offers DateTime operations as an injectable service, mostly by forwarding each call to the
 * injected IDateTimeService. Some members are computed locally with DateTime's own methods
 * instead: the enum-valued CompareTo, the two-date Date check, Equals and CompareTo against an
 * object, and Compare. No state is kept besides the inner service, so calls can be made in any
 * order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    [ExcludeFromCodeCoverage]
    [Service(typeof(ILegacyDateTimeService), ServiceType.Bean)]
    public class LegacyDateTimeService : ILegacyDateTimeService
    {
        readonly IDateTimeService mDateTimeService;

        public LegacyDateTimeService(IDateTimeService dateTimeService)
        {
            mDateTimeService = dateTimeService;    
        }

        /// <summary>
        /// The values mirror the sign convention of DateTime.CompareTo, so casting a result to int
        /// gives -1, 0 or 1.
        /// </summary>
        public enum CompareResult { Before = -1, Equal = 0, After = 1 }

        public CompareResult CompareTo(DateTime date1, DateTime date2)
        {
            // DateTime.CompareTo compares ticks only and ignores Kind. A UTC value and a local
            // value with the same ticks therefore count as Equal.
            int compareResult = date1.CompareTo(date2);
            // Only the sign is kept: 10:00 against 09:00 on the same day gives a positive number
            // and so After.
            if (compareResult > 0)
                return CompareResult.After;
            if (compareResult < 0)
                return CompareResult.Before;
            return CompareResult.Equal;
        }
        /// <summary>
        /// Compares calendar days only. 00:01 and 23:59 on the same day give true, while 23:59 and
        /// 00:01 of the following day give false.
        /// </summary>
        public bool Date( DateTime Value1, DateTime Value2 )
        {
            return Value1.Date.Equals( Value2.Date );
        }

        /// <summary>
        /// DateTime.Equals(object) is true only for a boxed DateTime with the same ticks. A null or
        /// any other type gives false rather than an error.
        /// </summary>
        public bool Equals( DateTime Value1, object value2 )
        {
            return Value1.Equals( value2 );
        }

        /// <summary>
        /// Returns DateTime.CompareTo(object) as it is: null counts as smaller and gives 1, and a
        /// non-DateTime argument throws ArgumentException.
        /// </summary>
        public int CompareTo( DateTime Value, object value2 )
        {
            return Value.CompareTo( value2 );
        }

        public int Day( DateTime Value )
        {
            return mDateTimeService.Day( Value );
        }

        public int DayOfWeek( DateTime Value )
        {
            return mDateTimeService.DayOfWeek( Value );
        }

        public int DayOfYear( DateTime Value )
        {
            return mDateTimeService.DayOfYear( Value );
        }

        public int Hour( DateTime Value )
        {
            return mDateTimeService.Hour( Value );
        }

        public int Millisecond( DateTime Value )
        {
            return mDateTimeService.Millisecond( Value );
        }

        public int Minute( DateTime Value )
        {
            return mDateTimeService.Minute( Value );
        }

        public int Month( DateTime Value )
        {
            return mDateTimeService.Month( Value );
        }

        public int Second( DateTime Value )
        {
            return mDateTimeService.Second( Value );
        }

        public long Ticks( DateTime Value )
        {
            return mDateTimeService.Ticks( Value );
        }

        public TimeSpan TimeOfDay( DateTime Value )
        {
            return mDateTimeService.TimeOfDay( Value );
        }

        public int Year( DateTime Value )
        {
            return mDateTimeService.Year( Value );
        }

        public DateTime Add( DateTime Value, TimeSpan value2 )
        {
            return mDateTimeService.Add( Value, value2 );
        }

        public DateTime AddDays( DateTime Value, double value2 )
        {
            return mDateTimeService.AddDays( Value, value2 );
        }

        public DateTime AddHours( DateTime Value, double value2 )
        {
            return mDateTimeService.AddHours( Value, value2 );
        }

        public DateTime AddMilliseconds( DateTime Value, double value2 )
        {
            return mDateTimeService.AddMilliseconds( Value, value2 );
        }

        public DateTime AddMinutes( DateTime Value, double value2 )
        {
            return mDateTimeService.AddMinutes( Value, value2 );
        }

        public DateTime AddMonths( DateTime Value, int months )
        {
            return mDateTimeService.AddMonths( Value, months );
        }

        public DateTime AddSeconds( DateTime Value, double value2 )
        {
            return mDateTimeService.AddSeconds( Value, value2 );
        }

        public DateTime AddTicks( DateTime Value, long value2 )
        {
            return mDateTimeService.AddTicks( Value, value2 );
        }

        public DateTime AddYears( DateTime Value, int value2 )
        {
            return mDateTimeService.AddYears( Value, value2 );
        }

        /// <summary>
        /// Compare uses DateTime.Compare directly, while the two-DateTime Equals below goes through
        /// the inner service, so the two can follow different rules.
        /// </summary>
        public int Compare( DateTime Value1, DateTime Value2 )
        {
            return DateTime.Compare( Value1, Value2 );
        }

        public bool Equals( DateTime Value1, DateTime Value2 )
        {
            return mDateTimeService.Equals( Value1, Value2 );
        }

        public bool IsDaylightSavingTime( DateTime Value )
        {
            return mDateTimeService.IsDaylightSavingTime( Value );
        }

        public DateTime Parse( string s )
        {
            return mDateTimeService.Parse( s );
        }

        public TimeSpan Subtract( DateTime Value, DateTime value2 )
        {
            return mDateTimeService.Subtract( Value, value2 );
        }

        public DateTime Subtract( DateTime Value, TimeSpan value2 )
        {
            return mDateTimeService.Subtract( Value, value2 );
        }

        public string ToLongDateString( DateTime Value )
        {
            return mDateTimeService.ToLongDateString( Value );
        }

        public string ToLongTimeString( DateTime Value )
        {
            return mDateTimeService.ToLongTimeString( Value );
        }

        public string ToShortDateString( DateTime Value )
        {
            return mDateTimeService.ToShortDateString( Value );
        }

        public string ToShortTimeString( DateTime Value )
        {
            return mDateTimeService.ToShortTimeString( Value );
        }

        public string ToString( DateTime Value )
        {
            return mDateTimeService.ToString( Value );
        }

        public string ToString( DateTime Value, string format )
        {
            return mDateTimeService.ToString( Value, format );
        }

        public bool TryParse( string input, out DateTime output )
        {
            return mDateTimeService.TryParse( input, out output );
        }

        /// <summary>
        /// This one-argument Date goes through the inner service and returns a DateTime, unlike the
        /// two-argument Date above, which returns a bool.
        /// </summary>
        public DateTime Date( DateTime Value )
        {
            return mDateTimeService.Date( Value );
        }
    }
}
