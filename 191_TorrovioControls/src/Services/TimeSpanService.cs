using System;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    [Service(typeof(ITimeSpanService), ServiceType.Bean)]
    public class TimeSpanService : ITimeSpanService
    {
        public enum CompareResult { Less = -1, Equal = 0, Greater = 1 }

        public TimeSpan Zero => TimeSpan.Zero;

        public int Days(TimeSpan value) => value.Days;

        public int Hours(TimeSpan value) => value.Hours;

        public int Milliseconds(TimeSpan value) => value.Milliseconds;

        public int Minutes(TimeSpan value) => value.Minutes;

        public int Seconds(TimeSpan value) => value.Seconds;

        public long Ticks(TimeSpan value) => value.Ticks;

        public double TotalDays(TimeSpan value) => value.TotalDays;

        public double TotalHours(TimeSpan value) => value.TotalHours;

        public double TotalMilliseconds(TimeSpan value) => value.TotalMilliseconds;

        public double TotalMinutes(TimeSpan value) => value.TotalMinutes;

        public double TotalSeconds(TimeSpan value) => value.TotalSeconds;

        public TimeSpan Add(TimeSpan value1, TimeSpan value2) => value1.Add(value2);

        /// <summary>
        /// Less means value is shorter than value2, Equal the same length, Greater longer.
        /// </summary>
        public CompareResult Compare(TimeSpan value, TimeSpan value2)
        {
            int result = value.CompareTo(value2);
            if (result > 0)
                return CompareResult.Greater;
            if (result < 0)
                return CompareResult.Less;
            return CompareResult.Equal;
        }

        public bool Equals(TimeSpan value, TimeSpan value2) => value.Equals(value2);

        public bool Equals(TimeSpan value, object value2) => value.Equals(value2);

        public TimeSpan FromDays(double value) => TimeSpan.FromDays(value);

        public TimeSpan FromHours(double value) => TimeSpan.FromHours(value);

        public TimeSpan FromMilliseconds(double value) => TimeSpan.FromMilliseconds(value);

        public TimeSpan FromMinutes(double value) => TimeSpan.FromMinutes(value);

        public TimeSpan FromSeconds(double value) => TimeSpan.FromSeconds(value);

        public TimeSpan FromTicks(long value) => TimeSpan.FromTicks(value);

        public TimeSpan Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentNullException(nameof(value));

            return TimeSpan.Parse(value);
        }

        public TimeSpan Subtract(TimeSpan value1, TimeSpan value2) => value1.Subtract(value2);

        public string ToString(TimeSpan value) => value.ToString();
    }
}
