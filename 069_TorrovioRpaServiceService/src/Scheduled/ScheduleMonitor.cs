using System;
using System.Threading;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Common.Scheduling;

namespace Torrovio.RpaService.Service.Scheduled
{
	/// <summary>
	/// Watches the weekly schedule read from the schedule file and tells when the current time enters
	/// a scheduled interval (<see cref="ScheduleStarted"/>) and when it leaves it (<see cref="ScheduleEnded"/>).
	/// </summary>
	public class ScheduleMonitor : IDisposable
	{
		const int CHECK_INTERVAL_SECS = 30;

		readonly WeeklySchedule mSchedule;
		readonly object mLock = new object();
		Timer mTimer;
		bool mInSchedule;

		public event EventHandler ScheduleStarted;
		public event EventHandler ScheduleEnded;

		/// <summary>
		/// Reads the schedule; an invalid or missing file throws.
		/// </summary>
		public ScheduleMonitor(string scheduleFilePath)
		{
			mSchedule = WeeklySchedule.FromFile(scheduleFilePath);
		}

		/// <summary>
		/// The daily schedule of the interval the current time is in; null outside the schedule.
		/// </summary>
		public DailySchedule CurrentSchedule { get; private set; }

		/// <summary>
		/// Checks the schedule now and then every <see cref="CHECK_INTERVAL_SECS"/> seconds.
		/// </summary>
		public void Start()
		{
			lock (mLock)
			{
				mTimer?.Dispose();
				mTimer = new Timer(_ => CheckSchedule(), null, TimeSpan.Zero, TimeSpan.FromSeconds(CHECK_INTERVAL_SECS));
			}
		}

		public void Stop()
		{
			lock (mLock)
			{
				mTimer?.Dispose();
				mTimer = null;
			}
		}

		public void Dispose()
		{
			Stop();
		}

		void CheckSchedule()
		{
			bool started = false, ended = false;
			lock (mLock)
			{
				if (mTimer == null)
				{
					return;
				}

				bool inSchedule = mSchedule.IsInSchedule(DateTime.Now);
				if (inSchedule)
				{
					CurrentSchedule = mSchedule.CurrentSchedule;
				}

				if (inSchedule != mInSchedule)
				{
					mInSchedule = inSchedule;
					started = inSchedule;
					ended = !inSchedule;
				}
			}

			try
			{
				if (started)
				{
					ScheduleStarted?.Invoke(this, EventArgs.Empty);
				}
				else if (ended)
				{
					ScheduleEnded?.Invoke(this, EventArgs.Empty);
					CurrentSchedule = null;
				}
			}
			catch (Exception e)
			{
				Loggers.Error("Error handling schedule change.", e);
			}
		}
	}
}
