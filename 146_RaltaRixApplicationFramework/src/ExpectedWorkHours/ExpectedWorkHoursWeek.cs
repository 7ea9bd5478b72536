using System;
using Newtonsoft.Json;

namespace RaltaRix.ApplicationFramework.ExpectedWorkHours
{
    /// <summary>
    /// A person's expected hours for each day of one week, plus the moment the week refers to.
    /// </summary>
    public class ExpectedWorkHoursWeek
    {
        /// <summary>
        /// The DateTime for which this object was initialized.
        /// </summary>
        [JsonIgnore]
        public DateTime Now { get; private set; }

        /// <summary>
        /// The date of Now
        /// </summary>
        [JsonIgnore]
        public DateTime Date { get { return Now.Date; } }

        /// <summary>
        /// The day of the week contained in date.
        /// </summary>
        [JsonIgnore]
        public DayOfWeek DOW { get { return Date.DayOfWeek; } }

        // An array of work days in ExpectedWorkHoursWeek. The index should be
        // DayOfWeek.xxx, where xxx is the day of the week.
        private readonly ExpectedWorkHoursDay[] mThisWeek = new ExpectedWorkHoursDay[7];

        /// <summary>
        /// Default constructor creates a week with default ExpectedWorkHoursDay objects.
        /// </summary>
        public ExpectedWorkHoursWeek()
        {
            Now = DateTime.Now;

            // Every slot gets its own default day, so all seven days are non-null.
            for (var day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
            {
                mThisWeek[(int)day] = new ExpectedWorkHoursDay();
            }
        }

        /// <summary>
        /// Copies the referenced ExpectedWorkHoursDay week into a new ExpectedWorkHoursWeek object
        /// </summary>
        /// <param name="week"></param>
        public ExpectedWorkHoursWeek(ExpectedWorkHoursDay[] week)
        {
            Now = DateTime.Now;

            // Arrays with any length other than seven leave every day null; a null array throws.
            if (week.Length != 7)
            {
                return;
            }

            for (var day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
            {
                mThisWeek[(int)day] = new ExpectedWorkHoursDay(week[(int)day]);
            }
        }

        /// <summary>
        /// Copies the referenced ExpectedWorkHoursWeek into a new ExpectedWorkHoursWeek instance.
        /// </summary>
        /// <param name="week"></param>
        public ExpectedWorkHoursWeek(ExpectedWorkHoursWeek week)
        {
            // The days are copied one by one, so changing a day in the copy does not change the
            // source week.
            Now = week.Now;

            for (var day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
            {
                mThisWeek[(int)day] = new ExpectedWorkHoursDay(week[(int)day]);
            }
        }

        public void UpdateDate()
        {
            Now = DateTime.Now;
        }

        public void UpdateNow(DateTime newDate)
        {
            Now = newDate;
        }

        public ExpectedWorkHoursDay Sunday
        {
            get { return mThisWeek[0]; }
            set { mThisWeek[0] = value; }
        }
        public ExpectedWorkHoursDay Monday
        {
            get { return mThisWeek[1]; }
            set { mThisWeek[1] = value; }
        }
        public ExpectedWorkHoursDay Tuesday
        {
            get { return mThisWeek[2]; }
            set { mThisWeek[2] = value; }
        }
        public ExpectedWorkHoursDay Wednesday
        {
            get { return mThisWeek[3]; }
            set { mThisWeek[3] = value; }
        }
        public ExpectedWorkHoursDay Thursday
        {
            get { return mThisWeek[4]; }
            set { mThisWeek[4] = value; }
        }
        public ExpectedWorkHoursDay Friday
        {
            get { return mThisWeek[5]; }
            set { mThisWeek[5] = value; }
        }
        public ExpectedWorkHoursDay Saturday
        {
            get { return mThisWeek[6]; }
            set { mThisWeek[6] = value; }
        }

        /// <summary>
        /// Indexer and Today are not serialized; only the seven named day properties are.
        /// </summary>
        [JsonIgnore]
        public ExpectedWorkHoursDay this[int idx]
        {
            // An index outside 0 to 6 returns a new default day that is not stored, and setting
            // such an index is ignored.
            get { return (idx < 0 || idx > 6) ? new ExpectedWorkHoursDay() : mThisWeek[idx]; }
            set { if ((idx < 0 || idx > 6)) return; mThisWeek[idx] = value; }
        }

        /// <summary>
        /// Access to today's expected work hours by referencing ExpectedWorkHours.Today
        /// </summary>
        /// <remarks>
        /// Returns same value as this[DOW].
        /// </remarks>
        [JsonIgnore]
        public ExpectedWorkHoursDay Today
        {
            // Today follows Now, so calling UpdateDate or UpdateNow can make it point at a
            // different day.
            get { return mThisWeek[(int)DOW]; }
            set { mThisWeek[(int)DOW] = value; }
        }
    }
}
