/*
 * Declares a TimeSpan facade in which every operation, including those TimeSpan offers as instance
 * properties, takes its spans as arguments and returns a value. The contract has no setters, so it
 * needs no order of calls. Component accessors return whole numbers, the Total accessors return
 * doubles, and the remaining members cover building, adding, subtracting, comparing, parsing and
 * formatting spans.
 */
namespace Torrovio.Controls.Services {
    using System;

    /// <summary>
    /// Compare's result type is reached through TimeSpanService, so both callers and
    /// implementations depend on that name as well as on this interface.
    /// </summary>
    public interface ITimeSpanService {
        /// <summary>
        /// The empty span, useful as a starting total for Add or as the reference value for Equals
        /// and Compare.
        /// </summary>
        TimeSpan Zero { get; }

        /// <summary>
        /// Whole days only; for a span of 1 day 6 hours, TimeSpan gives 1 here and 1.25 from
        /// TotalDays.
        /// </summary>
        int Days( TimeSpan value );

        /// <summary>
        /// With TimeSpan semantics this is the hour component left over after whole days, so a
        /// 30-hour span gives 6 here but 30 from TotalHours.
        /// </summary>
        int Hours( TimeSpan value );

        /// <summary>
        /// Milliseconds within the current second, not the length of the whole span.
        /// </summary>
        int Milliseconds( TimeSpan value );

        /// <summary>
        /// Minutes within the current hour; a 90-minute span gives 30 here and 90 from
        /// TotalMinutes.
        /// </summary>
        int Minutes( TimeSpan value );

        /// <summary>
        /// Seconds within the current minute; a 90-second span gives 30 here and 90 from
        /// TotalSeconds.
        /// </summary>
        int Seconds( TimeSpan value );

        /// <summary>
        /// The only accessor that gives the full length exactly, as a long; one second is
        /// 10,000,000 ticks.
        /// </summary>
        long Ticks( TimeSpan value );

        /// <summary>
        /// Returns a double so the fraction survives, meaning 36 hours reads as 1.5 days.
        /// </summary>
        double TotalDays( TimeSpan value );

        /// <summary>
        /// The whole span in hours, fraction included, unlike Hours.
        /// </summary>
        double TotalHours( TimeSpan value );

        /// <summary>
        /// The whole span in milliseconds as a double, unlike Milliseconds, which stays under one
        /// second.
        /// </summary>
        double TotalMilliseconds( TimeSpan value );

        /// <summary>
        /// The whole span in minutes, fraction included; 90 seconds reads as 1.5.
        /// </summary>
        double TotalMinutes( TimeSpan value );

        /// <summary>
        /// The whole span in seconds, fraction included; 1,500 milliseconds reads as 1.5.
        /// </summary>
        double TotalSeconds( TimeSpan value );

        /// <summary>
        /// Adds two TimeSpans and results in the total of the two TimeSpans added together.
        /// </summary>
        /// <param name="value1">The first TimeSpan value to add.</param>
        /// <param name="value2">The second TimeSpan value to add.</param>
        /// <returns>TimeSpan representing the total of the two TimeSpans added together.</returns>
        TimeSpan Add( TimeSpan value1, TimeSpan value2 );

        /// <summary>
        /// Compares two TimeSpans and returns the comparison result.
        /// </summary>
        /// <param name="value">The first TimeSpan value to compare.</param>
        /// <param name="value2">The second TimeSpan value to compare.</param>
        /// <returns>The comparison result.</returns>
        TimeSpanService.CompareResult Compare( TimeSpan value, TimeSpan value2 );

        /// <summary>
        /// Compares two TimeSpan values to see if they are equal.
        /// </summary>
        /// <param name="value">The first TimeSpan value.</param>
        /// <param name="value2">The second TimeSpan value.</param>
        /// <returns>A boolean indicating whether or not the two TimeSpans are equal.</returns>
        bool Equals( TimeSpan value, TimeSpan value2 );

        /// <summary>
        /// Compares a TimeSpan to a specified object to see if they are equal.
        /// </summary>
        /// <param name="value">The TimeSpan value.</param>
        /// <param name="value2">The object value.</param>
        /// <returns>A boolean indicating whether or not the TimeSpan is equal to the object.</returns>
        bool Equals( TimeSpan value, object value2 );

        /// <summary>
        /// New TimeSpan of the specified number of days.
        /// </summary>
        /// <param name="value">The number of days.</param>
        /// <returns>A new TimeSpan of the specified number of days.</returns>
        TimeSpan FromDays( double value );

        /// <summary>
        /// New TimeSpan of the specified number of hours.
        /// </summary>
        /// <param name="value">The number of hours.</param>
        /// <returns>A new TimeSpan of the specified number of hours.</returns>
        TimeSpan FromHours( double value );

        /// <summary>
        /// A new TimeSpan the specified number of milliseconds.
        /// </summary>
        /// <param name="value">The number of milliseconds.</param>
        /// <returns>A new TimeSpan the specified number of milliseconds.</returns>
        TimeSpan FromMilliseconds( double value );

        /// <summary>
        /// New TimeSpan of the specified number of minutes.
        /// </summary>
        /// <param name="value">The number of minutes.</param>
        /// <returns>A new TimeSpan of the specified number of minutes.</returns>
        TimeSpan FromMinutes( double value );

        /// <summary>
        /// New TimeSpan of the specified number of seconds.
        /// </summary>
        /// <param name="value">The number of seconds.</param>
        /// <returns>A new TimeSpan of the specified number of seconds.</returns>
        TimeSpan FromSeconds( double value );

        /// <summary>
        /// A new TimeSpan the specified number of ticks.
        /// </summary>
        /// <param name="value">The number of ticks.</param>
        /// <returns>A new TimeSpan the specified number of ticks.</returns>
        TimeSpan FromTicks( long value );

        /// <summary>
        /// Creates a new TimeSpan from a string representation.
        /// </summary>
        /// <param name="value">The string value.</param>
        /// <returns>A new TimeSpan.</returns>
        TimeSpan Parse( string value );

        /// <summary>
        /// Subtracts one TimeSpan from another and results in the difference.
        /// </summary>
        /// <param name="value1">The first TimeSpan value.</param>
        /// <param name="value2">The second TimeSpan value.</param>
        /// <returns>A TimeSpan representing the difference in time.</returns>
        TimeSpan Subtract( TimeSpan value1, TimeSpan value2 );

        /// <summary>
        /// Converts the value of the TimeSpan object to its equivalent string representation.
        /// </summary>
        /// <param name="value">The TimeSpan value.</param>
        /// <returns>A String that represents the value of this TimeSpan instance.</returns>
        string ToString( TimeSpan value );
    }
}
