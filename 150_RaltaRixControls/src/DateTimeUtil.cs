/*
 * Wraps the members of System.DateTime as instance methods of a designer component, so each date
 * operation can be called as a method that takes the date as its first argument and returns a
 * plain value. Every method is stateless: it reads only its arguments or the system clock and
 * forwards to the matching DateTime, Calendar or CultureInfo call. Calls may therefore come in any
 * order. Results depend only on the input, except that Now, Today and UtcNow read the clock and
 * culture-dependent parsing and formatting read the thread's current culture. The only state is
 * the components container, which InitializeComponent creates and Dispose releases.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using RaltaRix;
using RaltaRix.TypeManagement;
using System.Globalization;

namespace RaltaRix.Controls
{
  [ToolboxBitmap(typeof(DateTimeUtil),"StringUtils.bmp")] 
  [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
  [global::RaltaRix.Design.DefaultConnectableMember("Value",System.Reflection.MemberTypes.Property)]
  [global::RaltaRix.Design.StartingMember("Value",System.Reflection.MemberTypes.Property)]
  public class DateTimeUtil : System.ComponentModel.Component
  {
    /// <summary>
    /// Created by both constructors through InitializeComponent and released in Dispose(bool).
    /// </summary>
    private System.ComponentModel.Container components;

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DateTimeUtil"/> class.
    /// </summary>
    /// <param name="container">An <see cref="IContainer"/> that represents the container for the component.</param>
    public DateTimeUtil(System.ComponentModel.IContainer container)
    {
      ///
      /// Required for Windows.Forms Class Composition Designer support
      ///
      container.Add(this);
      // The component is added to the container before initialization, so the container owns and
      // later disposes this instance; a null container throws here before InitializeComponent
      // runs.
      InitializeComponent();

    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DateTimeUtil"/> class.
    /// </summary>
    public DateTimeUtil()
    {
      ///
      /// This call is required by the Windows.Forms Designer.
      ///
      InitializeComponent();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime Date( System.DateTime Value)
    {
      // Strips the time part: a value at 14:30 becomes midnight of the same day, and its Kind is
      // kept.
      return Value.Date;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int Day( System.DateTime Value)
    {
      return Value.Day;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int DayOfWeek( System.DateTime Value)
    {
      // Casts the DayOfWeek enum, so Sunday gives 0 and Saturday gives 6.
      return  (int) Value.DayOfWeek;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int DayOfYear( System.DateTime Value)
    {
      // Ranges from 1 to 365, or to 366 in a leap year.
      return Value.DayOfYear;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int Hour( System.DateTime Value)
    {
      return Value.Hour;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int Millisecond( System.DateTime Value)
    {
      // Ranges from 0 to 999; finer fractions of a second are dropped.
      return Value.Millisecond;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int Minute( System.DateTime Value)
    {
      return Value.Minute;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int Month( System.DateTime Value)
    {
      // Ranges from 1 to 12.
      return Value.Month;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime Now( )
    {
      // Local time read from the system clock at the moment of the call, so two calls can return
      // different values.
      return DateTime.Now;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int Second( System.DateTime Value)
    {
      return Value.Second;
    }


    [MemberVisibility(MemberVisibilityLevel.Public)]
    public long Ticks( System.DateTime Value)
    {
      // One second is 10,000,000 ticks of 100 nanoseconds each.
      return Value.Ticks;
    }
    
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public TimeSpan TimeOfDay( System.DateTime Value)
    {
      // Time elapsed since midnight: a value at 14:30 gives a TimeSpan of 14 hours 30 minutes.
      return Value.TimeOfDay;
    }
    
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime Today( )
    {
      // Today's local date with the time part set to 00:00.
      return DateTime.Today;
    }

    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime UtcNow( )
    {
      // Unlike Now, the result has Kind Utc and no local offset applied.
      return DateTime.UtcNow;
    }

    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int Year( System.DateTime Value)
    {
      return Value.Year;
    }
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime Add( System.DateTime Value,TimeSpan value2)
    {
      // A negative span moves the date back; a result outside DateTime's range throws
      // ArgumentOutOfRangeException.
      return Value.Add(value2);
    }


    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime AddDays( System.DateTime Value,double value2)
    {
      // Fractional amounts are allowed: 1.5 adds 36 hours.
      return Value.AddDays(value2);
    }


    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime AddHours( System.DateTime Value,double value2)
    {
      return Value.AddHours(value2);
    }

    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime AddMilliseconds( System.DateTime Value,double value2)
    {
      return Value.AddMilliseconds(value2);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime AddMinutes( System.DateTime Value,double value2)
    {
      return Value.AddMinutes(value2);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime AddMonths(System.DateTime Value, int months)
    {
      // If the target month is shorter, the day is clamped to its last day, so day 31 plus one
      // month lands on day 30 of a 30-day month.
      return Value.AddMonths(months);
    }
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime AddSeconds( System.DateTime Value,double value2)
    {
      return Value.AddSeconds(value2);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime AddTicks( System.DateTime Value,long value2)
    {
      return Value.AddTicks(value2);
    }
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime AddYears( System.DateTime Value,int value2)
    {
      // A leap day plus one year becomes the last day of February.
      return Value.AddYears(value2);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int Compare( System.DateTime Value1,System.DateTime Value2)
    {
      // Returns a negative number, zero or a positive number; only ticks are compared, so Kind is
      // ignored.
      return DateTime.Compare(Value1,Value2);
    }
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int CompareTo( System.DateTime Value,object value2)
    {
      // value2 must be null or a boxed DateTime; null counts as earlier than any date and gives 1,
      // and any other type throws ArgumentException.
      return Value.CompareTo(value2);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int DaysInMonth( int year,int month)
    {
      // Month must be 1 to 12 and year 1 to 9999, otherwise ArgumentOutOfRangeException; month 2
      // of a leap year gives 29.
      return DateTime.DaysInMonth(year,month);
    }
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Equals( System.DateTime Value1,System.DateTime Value2)
    {
      // Compares ticks only, so a local value and a UTC value with equal ticks are equal.
      return Value1.Equals(Value2);
    }
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Equals( System.DateTime Value1,object value2)
    {
      // Gives false when value2 is null or is not a DateTime.
      return Value1.Equals(value2);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Date( DateTime Value1, DateTime Value2)
    {
      // This overload of Date tests whether two values fall on the same calendar day, ignoring the
      // time: 08:00 and 23:59 on one day give true.
      return Value1.Date.Equals(Value2.Date);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool IsDaylightSavingTime(System.DateTime Value)
    {
      // Uses the local time zone's rules; a value whose Kind is Utc gives false.
      return Value.IsDaylightSavingTime();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool IsLeapYear( int year)
    {
      // Years divisible by 4 are leap years, except centuries not divisible by 400, so 1900 gives
      // false and 2000 true; a year outside 1 to 9999 throws.
      return DateTime.IsLeapYear(year);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime Parse( string s)
    {
      // Uses the current culture; unparseable text throws FormatException and null throws
      // ArgumentNullException, whereas TryParse below returns false instead.
      return DateTime.Parse(s);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime ParseExact( string input, string format,CultureInfo culture)
    {
      // The input must match the format exactly, using the given culture's month names and
      // separators.
      return DateTime.ParseExact(input,format,culture);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime ParseExact( string input, string format,string culture)
    {
      // The culture is built from its name on every call; an unknown name throws an
      // ArgumentException before any parsing.
      System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(culture);
      return DateTime.ParseExact(input,format,ci);
    }

    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public TimeSpan Subtract(System.DateTime Value, System.DateTime value2)
    {
      // Gives the span from value2 to Value, which is negative when value2 is later.
      return Value.Subtract(value2);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public DateTime Subtract(System.DateTime Value,TimeSpan value2)
    {
      // Moves back by the span; a result below DateTime.MinValue throws
      // ArgumentOutOfRangeException.
      return Value.Subtract(value2);
    }
    
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string ToLongDateString( System.DateTime Value)
    {
      // This and the following three formatters use the current culture's long and short patterns.
      return Value.ToLongDateString();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string ToLongTimeString( System.DateTime Value)
    {
      return Value.ToLongTimeString();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string ToShortDateString(System.DateTime Value)
    {
      return Value.ToShortDateString();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string ToShortTimeString(System.DateTime Value)
    {
      return Value.ToShortTimeString();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string ToString( System.DateTime Value)
    {
      return Value.ToString();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string ToString(System.DateTime Value,string format)
    {
      // A null or empty format behaves like the general format; an invalid format throws
      // FormatException.
      return Value.ToString(format);
    }

    /// <summary>
    /// Compares date1 to date2 and returns whether they are Equal, Before or After.
    /// </summary>
    /// <param name="date1">The date to compare with date2</param>
    /// <param name="date2">The comparison date</param>
    /// <returns>A <see cref="CompareResult"/> indicating the result.</returns>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public CompareResult CompareTo(DateTime date1,DateTime date2)
    {
      // Maps the sign of the comparison onto CompareResult by testing sign rather than exact
      // value, so any positive result means date1 is later.
      int iResult = date1.CompareTo(date2);

      // set the ReturnValue
      if (iResult == 0)
        return CompareResult.Equal;
      else if (iResult > 0)
        return CompareResult.After;
      else
        return CompareResult.Before;
    }

    /// <summary>
    /// Parses the input as a date time and returns true if the input can be converted to a valid <see cref="DateTime"/>.  If the input is
    /// not convertible to a valid <see cref="DateTime"/> then false is returned.
    /// </summary>
    /// <param name="input">The input <see cref="string"/> representing a date time.</param>
    /// <param name="output">The valid output <see cref="DateTime"/> representing the input string.</param>
    /// <returns>True if successfully converted valid input or False if not.</returns>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool TryParse(string input,out DateTime output)
    {
      // On failure returns false and sets output to DateTime.MinValue; parsing uses the current
      // culture.
      return DateTime.TryParse(input,out output);
    }

    /// <summary>
    /// The values follow the sign convention of DateTime.CompareTo, so Before (-1) means the first
    /// date is earlier.
    /// </summary>
    public enum CompareResult : int
    {
      Before = -1,
      Equal = 0,
      After = 1
    }

    /// <summary>
    /// Returns the week of the year that the <paramref name="date"/> falls
    /// within according to the specified <see cref="CalendarWeekRule"/> and
    /// <see paramref="DayOfWeek"/>.
    /// </summary>
    /// <param name="date">The date of the week of year you want to retrieve.</param>
    /// <param name="rule">The <see cref="CalendarWeekRule"/> indicating how to determine the first calendar week of the year.</param>
    /// <param name="firstDayOfWeek">The day indicating the first day of the week</param>
    /// <returns>An <see cref="int"/> representing the week of the year that the date provided falls within.</returns>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public int WeekOfYear(DateTime date, CalendarWeekRule rule, DayOfWeek firstDayOfWeek)
    {
      // get the invariant culture calendar
      Calendar cal = CultureInfo.InvariantCulture.Calendar;
      // return the week of year from it
      return cal.GetWeekOfYear(date, rule, firstDayOfWeek);
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // disposing is true only on an explicit Dispose call; only then is the owned container
      // released.
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      // Runs in both cases, so the base Component cleanup always happens.
      base.Dispose( disposing );
    }
  }
}
