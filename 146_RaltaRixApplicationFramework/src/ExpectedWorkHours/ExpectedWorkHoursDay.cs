/*
 * Holds one day's expected hours as start and end time strings plus break and lunch integers, with
 * a copying constructor and value equality over all four fields.
 */
namespace RaltaRix.ApplicationFramework.ExpectedWorkHours
{
    public class ExpectedWorkHoursDay
    {
        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public int BreakElapsed { get; set; }

        public int LunchElapsed { get; set; }

        public ExpectedWorkHoursDay()
        {
            // A new day has equal start and end strings and zero break and lunch.
            StartTime = "12:00 AM";
            EndTime = "12:00 AM";
            BreakElapsed = 0;
            LunchElapsed = 0;
        }

        public ExpectedWorkHoursDay(ExpectedWorkHoursDay day)
        {
            // Copies each field into a separate object; a null day throws NullReferenceException
            // here.
            StartTime = day.StartTime;
            EndTime = day.EndTime;
            BreakElapsed = day.BreakElapsed;
            LunchElapsed = day.LunchElapsed;
        }

        public static bool operator == (ExpectedWorkHoursDay day1, ExpectedWorkHoursDay day2)
        {
            // The same reference, including both null, is equal, and exactly one null is unequal;
            // otherwise the strings compare ordinally, so "9:00 AM" and "09:00 AM" differ.
            if (ReferenceEquals(day1, day2))
            {
                return true;
            }

            if (ReferenceEquals(day1, null) || ReferenceEquals(day2, null))
            {
                return false;
            }

            return (day1.StartTime == day2.StartTime &&
                    day1.EndTime == day2.EndTime &&
                    day1.BreakElapsed == day2.BreakElapsed &&
                    day1.LunchElapsed == day2.LunchElapsed);
        }

        public static bool operator != (ExpectedWorkHoursDay day1, ExpectedWorkHoursDay day2)
        {
            return !(day1 == day2);
        }
    }
}
