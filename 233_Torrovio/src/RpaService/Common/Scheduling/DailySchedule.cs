using System;

namespace Torrovio.RpaService.Common.Scheduling
{
	/// <summary>
	/// The work interval of one day of a <see cref="WeeklySchedule"/>: it starts at <see cref="StartTime"/>
	/// and lasts <see cref="DurationMinutes"/>, running on into the following days when longer than the rest of the day.
	/// </summary>
	public class DailySchedule
	{
		public DailySchedule(DayOfWeek day)
		{
			Day = day;
		}

		public DayOfWeek Day { get; }

		public bool Enabled { get; set; }

		/// <summary>
		/// Time of day the interval starts, e.g. "08:00".
		/// </summary>
		public string StartTime { get; set; }

		public int DurationMinutes { get; set; }

		/// <summary>
		/// Workgroup whose robot credentials are used while this interval runs.
		/// </summary>
		public string Workgroup { get; set; }

		/// <summary>
		/// Minute of the day the interval starts.
		/// </summary>
		public int GetStartMinute()
		{
			TimeSpan time = DateTime.Parse(StartTime).TimeOfDay;
			return (int)time.TotalMinutes;
		}
	}
}
