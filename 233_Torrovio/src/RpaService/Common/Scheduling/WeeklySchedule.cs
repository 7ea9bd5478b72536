/*
 * Decides whether a moment falls inside a weekly work plan of seven per-day
 * start-time-plus-duration settings, loaded from JSON. FromFile deserializes the plan and then
 * checks the enabled days. IsInSchedule expands each enabled day into whole-day intervals and
 * tests the moment against them. The matching day is remembered in CurrentSchedule.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Torrovio.RpaService.Common.Scheduling
{	
	public class WeeklySchedule
	{
		private const int MINUTES_IN_DAY = 24 * 60;

		public DailySchedule Sunday { get; set; }

		public DailySchedule Monday { get; set; }

		public DailySchedule Tuesday { get; set; }

		public DailySchedule Wednesday { get; set; }

		public DailySchedule Thursday { get; set; }

		public DailySchedule Friday { get; set; }

		public DailySchedule Saturday { get; set; }

		public DailySchedule CurrentSchedule { get; set; }

		/// <summary>
		/// Validate and IsInSchedule read this list, not the day properties, so both rely on it
		/// holding the same objects that the constructor puts in those properties.
		/// </summary>
		private readonly List<DailySchedule> mSchedules = new List<DailySchedule>();

		public WeeklySchedule()
		{
			Sunday = new DailySchedule(DayOfWeek.Sunday);
			Monday = new DailySchedule(DayOfWeek.Monday);
			Tuesday = new DailySchedule(DayOfWeek.Tuesday);
			Wednesday = new DailySchedule(DayOfWeek.Wednesday);
			Thursday = new DailySchedule(DayOfWeek.Thursday);
			Friday = new DailySchedule(DayOfWeek.Friday);
			Saturday = new DailySchedule(DayOfWeek.Saturday);

			mSchedules.Add(Sunday);
			mSchedules.Add(Monday);
			mSchedules.Add(Tuesday);
			mSchedules.Add(Wednesday);
			mSchedules.Add(Thursday);
			mSchedules.Add(Friday);
			mSchedules.Add(Saturday);
		}

		/// <summary>
		/// Days are checked Sunday to Saturday, and the first match wins. A shift that spills past
		/// midnight matches on the following day, but CurrentSchedule is still set to the day the
		/// shift started. A miss clears CurrentSchedule.
		/// </summary>
		public bool IsInSchedule(DateTime time)
		{	
			foreach (DailySchedule schedule in mSchedules)
			{
				if (!schedule.Enabled)
				{
					continue;
				}

				IEnumerable<WorkInterval> dailySchedules = GetWorkIntervals(schedule);

				foreach (WorkInterval dailySchedule in dailySchedules)
				{
					if (dailySchedule.Contains(time))
					{
						CurrentSchedule = schedule;
						return true;
					}
				}
			}

			CurrentSchedule = null;

			return false;
		}

		/// <summary>
		/// An empty or null path throws before the file is opened. Validation runs only after the
		/// whole file has been deserialized.
		/// </summary>
		public static WeeklySchedule FromFile(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				throw new ArgumentNullException("filePath");
			}

			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException(filePath);
			}

			using (StreamReader reader = new StreamReader(filePath))
			{
				string content = reader.ReadToEnd();

				WeeklySchedule schedule = JsonConvert.DeserializeObject<WeeklySchedule>(content);
				schedule.Validate();
				return schedule;
			}
		}

		/// <summary>
		/// Only enabled days are checked. A zero duration passes here and produces no intervals
		/// later. StartTime only has to parse with DateTime.TryParse.
		/// </summary>
		private void Validate()
		{
			if (mSchedules == null)
			{
				return;
			}

			foreach (DailySchedule schedule in mSchedules)
			{
				if (!schedule.Enabled)
				{
					continue;
				}

				if (schedule.DurationMinutes < 0)
				{
					throw new ApplicationException(string.Format("{0} schedule: invalid time duration {1}", schedule.Day, schedule.DurationMinutes));
				}

				DateTime startTime;
				if (string.IsNullOrWhiteSpace(schedule.StartTime) || !DateTime.TryParse(schedule.StartTime, out startTime))
				{
					throw new ApplicationException(string.Format("{0} schedule: invalid start time {1}", schedule.Day, schedule.StartTime));
				}
			}
		}

		/// <summary>
		/// Splits the duration at each midnight. For example, a start of 1320 with 180 minutes
		/// gives Friday 1320–1440, then Saturday 0–60. The day after Saturday wraps to Sunday.
		/// </summary>
		private IEnumerable<WorkInterval> GetWorkIntervals(DailySchedule dailySchedule)
		{
			List<WorkInterval> schedules = new List<WorkInterval>();

			if (!dailySchedule.Enabled)
			{
				return schedules;
			}

			DayOfWeek day = dailySchedule.Day;
			int startMinutes = dailySchedule.GetStartMinute();
			int durationMinutes = dailySchedule.DurationMinutes;

			while (durationMinutes > 0)
			{
				WorkInterval schedule = new WorkInterval()
				{
					Day = day,
					StartMinute = startMinutes
				};

				int leftover = MINUTES_IN_DAY - startMinutes;

				if (durationMinutes <= leftover)
				{
					schedule.EndMinute = startMinutes + durationMinutes;
					durationMinutes = 0;
				}
				else
				{
					schedule.EndMinute = MINUTES_IN_DAY;
					durationMinutes -= leftover;
					startMinutes = 0;
				}

				schedules.Add(schedule);

				if (day == DayOfWeek.Saturday)
				{
					day = DayOfWeek.Sunday;
				}
				else
				{
					day++;
				}
			}

			return schedules;
		}

		[DebuggerDisplay("{Day} - {StartMinute} to {EndMinute}")]
		private class WorkInterval
		{
			public DayOfWeek Day { get; set; }

			public int StartMinute { get; set; }

			public int EndMinute { get; set; }

			/// <summary>
			/// Both bounds are inclusive, so a moment exactly at EndMinute still counts. An
			/// EndMinute of 1440 covers the whole rest of the day.
			/// </summary>
			public bool Contains(DateTime time)
			{
				if (time.DayOfWeek != Day)
				{
					return false;
				}

				if (time.TimeOfDay.TotalMinutes < StartMinute)
				{
					return false;
				}

				if (time.TimeOfDay.TotalMinutes > EndMinute)
				{
					return false;
				}

				return true;
			}
		}
	}
}
