/*
 * TimeSpan helpers that read components and totals, and add, subtract, compare, parse and format
 * spans.
 */
using System;

namespace Torrovio.Controls.Services;

public interface ILegacyTimeSpanService
{
    /// <summary>
    /// The component and total forms differ: for a span of 1 day 2 hours, TimeSpan.Hours is 2 while
    /// TimeSpan.TotalHours is 26.
    /// </summary>
    int Days(TimeSpan Value);

    int Hours(TimeSpan Value);

    int Milliseconds(TimeSpan Value);

    int Minutes(TimeSpan Value);

    int Seconds(TimeSpan Value);

    long Ticks(TimeSpan Value);

    double TotalDays(TimeSpan Value);

    double TotalHours(TimeSpan Value);

    double TotalMilliseconds(TimeSpan Value);

    double TotalMinutes(TimeSpan Value);

    double TotalSeconds(TimeSpan Value);

    TimeSpan Add(TimeSpan Value, TimeSpan Value2);

    int Compare(TimeSpan Value, TimeSpan Value2);

    bool Equals(TimeSpan Value, TimeSpan Value2);

    bool Equals(TimeSpan Value, object value2);

    TimeSpan Parse(string s);

    TimeSpan Subtract(TimeSpan Value, TimeSpan Value2);

    string ToString(TimeSpan Value);

    TimeSpan Zero();
}
