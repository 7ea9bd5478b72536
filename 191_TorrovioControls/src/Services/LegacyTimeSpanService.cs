/*
 * Exposes TimeSpan operations as an injectable service, forwarding almost every call to the
 * injected ITimeSpanService. Milliseconds and Zero are answered locally from TimeSpan itself, and
 * Compare converts the inner result to int. No state is held apart from the inner service.
 */
using System;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    [Service( typeof( ILegacyTimeSpanService ), ServiceType.Bean )]
    public class LegacyTimeSpanService : ILegacyTimeSpanService
    {
        readonly ITimeSpanService mTimeSpanService;

        public LegacyTimeSpanService(ITimeSpanService timeSpanService)
        {
            mTimeSpanService = timeSpanService;
        }

        public int Days( TimeSpan Value )
        {
            return mTimeSpanService.Days( Value );
        }

        public int Hours( TimeSpan Value )
        {
            return mTimeSpanService.Hours( Value );
        }

        /// <summary>
        /// Read directly from the value, this is the millisecond component, not the total. For 1.5
        /// seconds it gives 500, whereas the total is 1500.
        /// </summary>
        public int Milliseconds( TimeSpan Value )
        {
            return Value.Milliseconds;
        }

        public int Minutes( TimeSpan Value )
        {
            return  mTimeSpanService.Minutes( Value );
        }

        public int Seconds( TimeSpan Value )
        {
            return mTimeSpanService.Seconds( Value );
        }

        /// <summary>
        /// Ticks count 100-nanosecond units, so one second is 10,000,000 ticks.
        /// </summary>
        public long Ticks( TimeSpan Value )
        {
            return mTimeSpanService.Ticks( Value );
        }

        public double TotalDays( TimeSpan Value )
        {
            return mTimeSpanService.TotalDays( Value );
        }

        public double TotalHours( TimeSpan Value )
        {
            return mTimeSpanService.TotalHours( Value );
        }

        public double TotalMilliseconds( TimeSpan Value )
        {
            return mTimeSpanService.TotalMilliseconds( Value );
        }

        public double TotalMinutes( TimeSpan Value )
        {
            return mTimeSpanService.TotalMinutes( Value );
        }

        public double TotalSeconds( TimeSpan Value )
        {
            return mTimeSpanService.TotalSeconds( Value );
        }

        public TimeSpan Add( TimeSpan Value, TimeSpan Value2 )
        {
            return mTimeSpanService.Add( Value, Value2 );
        }

        public int Compare( TimeSpan Value, TimeSpan Value2 )
        {
            // The inner result is cast to int, so callers always get a plain number from Compare.
            return (int)mTimeSpanService.Compare( Value, Value2 );
        }

        public bool Equals( TimeSpan Value, TimeSpan Value2 )
        {
            return mTimeSpanService.Equals( Value, Value2 );
        }

        public bool Equals( TimeSpan Value, object value2 )
        {
            return mTimeSpanService.Equals( Value, value2 );
        }

        public TimeSpan Parse( string s )
        {
            return mTimeSpanService.Parse( s );
        }

        public TimeSpan Subtract( TimeSpan Value, TimeSpan Value2 )
        {
            return mTimeSpanService.Subtract( Value, Value2 );
        }

        public string ToString( TimeSpan Value )
        {
            return mTimeSpanService.ToString( Value );
        }

        public TimeSpan Zero()
        {
            return TimeSpan.Zero;
        }
    }
}
