/*
 * Keeps a robot session and its runtime running during the schedule intervals read from
 * RpaSchedule.json under the all-users path. ScheduleStarted starts a background thread that runs
 * DoScheduleWork, and ScheduleEnded sets a flag that the loop reads to log off or shut down the
 * runtime and end the thread. Between those events, the loop wakes every 60 seconds and logs in
 * again when the runtime is missing, within the retry limit, or when the screen is locked.
 * CheckConfigSettings fills the retry count and interval, so it must succeed before Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.ServiceProcess;
using System.Threading;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Common.Scheduling;

namespace Torrovio.RpaService.Service.Scheduled
{
	using SessionManager = Torrovio.RpaService.Common.SessionManager; // the namespace Torrovio.RpaService.SessionManager would hide the class

	public class ScheduledModeWorker
	{
		/// <summary>
		/// Initialized means no launch has happened this interval, InRetry means at least one login
		/// has been made, and Exhausted means the retry limit was hit. Only the schedule-end path
		/// resets the state to Initialized.
		/// </summary>
		enum RuntimeLaunchRetryState
		{
			Initialized,
			InRetry,
			Exhausted
		}

		const int DEFAULT_INTERVAL_SECS = 60;
		const int MIN_RETRY_INTERVAL_MINS = 3;
		const string RETRY_LAUNCH_COUNT = "RuntimeLaunchRetryCount";
		const string RETRY_LAUNCH_INTERVAL = "RuntimeLaunchRetryIntervalMins";
		const string SCHEDULED_MODE_UNLOCK = "ScheduledModeUnlockScreen";
		const string SCHEDULE_JSON_PATH = "RpaService\\RpaSchedule.json";
		/// <summary>
		/// mIsRunning and mRuntimeTerminatePending are written by Start, Stop and the ScheduleEnded
		/// handler and read by the worker thread, hence volatile.
		/// </summary>
		volatile bool mIsRunning;
		volatile bool mRuntimeTerminatePending;
		bool mShouldMonitorScreenUnlock;
		ScheduleMonitor mScheduleMonitor;
		int mRetryCount;
		int mRetryIntervalMins;
		RuntimeLaunchRetryState mRuntimeLaunchRetry;
		/// <summary>
		/// Starts as SessionLogoff, which the loop treats as no recent logon; OnSessionChange
		/// overwrites it, and the loop resets it after the post-logon delay.
		/// </summary>
		SessionChangeReason mLastSessionChange = SessionChangeReason.SessionLogoff;
		SessionManager mSessionManager = new SessionManager(false);

		public ScheduledModeWorker()
		{
			var windowsLockSetting = AppSettings.Settings.ContainsKey(SCHEDULED_MODE_UNLOCK) ? AppSettings.Settings[SCHEDULED_MODE_UNLOCK] : string.Empty;
			// A missing key yields an empty string, which fails TryParse, so unlock monitoring
			// defaults to false with a warning.
			if (!bool.TryParse(windowsLockSetting, out mShouldMonitorScreenUnlock))
			{
				mShouldMonitorScreenUnlock = false;
				Loggers.Warn($"App Setting key '{SCHEDULED_MODE_UNLOCK}' value '{windowsLockSetting}' is invalid. Use default value: '{mShouldMonitorScreenUnlock}'");
			}
			else
			{
				Loggers.Debug($"RPA Service '{SCHEDULED_MODE_UNLOCK}': '{mShouldMonitorScreenUnlock}'");
			}
		}

		public bool CheckConfigSettings()
		{
			var retryCountSetting = AppSettings.Settings.ContainsKey(RETRY_LAUNCH_COUNT) ? AppSettings.Settings[RETRY_LAUNCH_COUNT] : string.Empty;
			// Zero is allowed and turns retries off; negative or non-numeric values fail the whole
			// check.
			if (!int.TryParse(retryCountSetting, out mRetryCount) || mRetryCount < 0)
			{
				Loggers.Error("App Setting key '" + RETRY_LAUNCH_COUNT + "' value '" + retryCountSetting + "' is invalid.");
				return false;
			}
			Loggers.Debug($"RPA Service '{RETRY_LAUNCH_COUNT}': '{mRetryCount}'");

			var retryIntervalMins = AppSettings.Settings.ContainsKey(RETRY_LAUNCH_INTERVAL) ? AppSettings.Settings[RETRY_LAUNCH_INTERVAL] : string.Empty;
			// The interval must be at least 3 minutes; lower or unparsable values fail the check.
			if (!int.TryParse(retryIntervalMins, out mRetryIntervalMins) || mRetryIntervalMins < MIN_RETRY_INTERVAL_MINS)
			{
				Loggers.Error("App Setting key '" + RETRY_LAUNCH_INTERVAL + "' value '" + retryIntervalMins + "' is invalid.");
				return false;
			}
			Loggers.Debug($"RPA Service '{RETRY_LAUNCH_INTERVAL}': '{mRetryIntervalMins}'");

			var scheduleFilePath = Path.Combine(AppSettings.AllUsersPath, SCHEDULE_JSON_PATH);
			if (!File.Exists(scheduleFilePath))
			{
				Loggers.Error("Schedule file does not exist at '" + scheduleFilePath + "'.");
				return false;
			}

			RuntimeLaunchStateHelper.Initialize();
			return true;
		}

		public bool Start()
		{
			Loggers.Info("Runtime launch retry feature: " + (mRetryCount == 0 ? "disabled" : "enabled") + ".");

			try
			{
				string scheduleFilePath = Path.Combine(AppSettings.AllUsersPath, SCHEDULE_JSON_PATH);
				mScheduleMonitor = new ScheduleMonitor(scheduleFilePath);
				// Each ScheduleStarted starts a new background thread, so the process does not
				// wait for it at exit.
				mScheduleMonitor.ScheduleStarted += (object sender, EventArgs eventArgs) =>
				{
					Loggers.Info("Schedule has started.");
					Thread thread = new Thread(this.DoScheduleWork)
					{
						IsBackground = true
					};
					thread.Start();
				};
				mScheduleMonitor.ScheduleEnded += (object sender, EventArgs eventArgs) =>
				{
					Loggers.Info("Schedule has ended.");
					// Only sets a flag; the worker thread does the logoff or shutdown on its next
					// pass, up to a minute later.
					mRuntimeTerminatePending = true;
				};
				// Set before the monitor starts, so a worker started by an immediate
				// ScheduleStarted does not see false and exit at once.
				mIsRunning = true;
				mScheduleMonitor.Start();
				return true;
			}
			catch (Exception ex)
			{
				Loggers.Error("Error starting schedule.", ex);
				return false;
			}
		}

		public void Stop()
		{
			// Worker loops exit at their next check of the flag, after their current sleep.
			mIsRunning = false;
			mScheduleMonitor?.Stop();
			mScheduleMonitor?.Dispose();
		}

		public void OnSessionChange(SessionChangeReason reason)
		{
			mLastSessionChange = reason;
		}

		bool IsRuntimeLaunchAllowed()
		{
			if (mRuntimeLaunchRetry == RuntimeLaunchRetryState.Initialized)
			{
				// First attempt - always allow launch
				return true;
			}

			if (mRuntimeLaunchRetry == RuntimeLaunchRetryState.Exhausted)
			{
				// retry count reached, dont launch again until next scheduled time interval
				return false;
			}

			if (mRetryCount == 0)
			{
				return false;
			}

			// Example with a retry count of 2 and an interval of 3: three launch records are
			// requested. With 2 records, a relaunch is allowed once the last one is 3 minutes old;
			// with 3 records, the state becomes Exhausted.
			var launchInfos = RuntimeLaunchStateHelper.GetLastLaunchInfos(mRetryCount + 1);
			// The last entry is taken as the latest launch; with no records, DateTime.MinValue
			// makes the interval check pass at once.
			var lastLaunch = launchInfos.Count > 0 ? launchInfos[launchInfos.Count - 1] : DateTime.MinValue;
			Loggers.Debug($"Runtime launch retry - actual count {launchInfos.Count}; last actual launch {lastLaunch}.");

			if (launchInfos.Count < mRetryCount + 1)
			{
				// total launch attempt has not reached retry count
				var earliestNextLaunch = lastLaunch.AddMinutes(mRetryIntervalMins);
				if (DateTime.Now >= earliestNextLaunch)
				{
					// enough time has elapsed since last launch
					Loggers.Debug("Runtime launch retry - retry Runtime launch.");
					return true;
				}
				else
				{
					Loggers.Debug($"Runtime launch retry - wait until after {earliestNextLaunch} to launch Runtime.");
					return false;
				}
			}
			else
			{
				Loggers.Info("Runtime launch retry count reached. Runtime won't be launched until next scheduled time interval.");
				mRuntimeLaunchRetry = RuntimeLaunchRetryState.Exhausted;
				return false;
			}
		}

		void DoScheduleWork()
		{
			// Read once when the thread starts and used for every login and logoff in this
			// interval.
			var robotGroup = mScheduleMonitor.CurrentSchedule?.Workgroup;
			while (mIsRunning)
			{
				Loggers.Debug("Scheduled work processing - started.");
				if ((mLastSessionChange == SessionChangeReason.SessionLogon)
					|| (mLastSessionChange == SessionChangeReason.SessionUnlock)
					|| (mLastSessionChange == SessionChangeReason.ConsoleConnect))
				{
					// If user just logged in, delay some and return so next time can check for Runtime launch state.
					Loggers.Debug("Scheduled work processing - post login delay.");
					// Resetting to SessionLogoff makes the delay happen once per logon. This
					// continue is outside the try, so only the 5-second sleep applies.
					mLastSessionChange = SessionChangeReason.SessionLogoff;
					Thread.Sleep(5 * 1000);
					continue;
				}

				SecureString encPass;
				string wpm, username, error, pwd;
				try
				{
					if (mRuntimeTerminatePending)
					{
						mRuntimeTerminatePending = false;
						Loggers.Info("Scheduler is not currently in scheduled time interval. Will terminate Runtime.");
						// The retry state is reset only if a launch happened, so the next interval
						// starts with a fresh first attempt.
						if (mRuntimeLaunchRetry != RuntimeLaunchRetryState.Initialized)
						{
							// Reset retry attempt count, as well as RuntimeLaunchRetryState, when schedule has ended.
							mRuntimeLaunchRetry = RuntimeLaunchRetryState.Initialized;
							RuntimeLaunchStateHelper.Initialize();
						}
						if (CredentialHelper.GetRobotCredentials(robotGroup, null, out wpm, out pwd, out encPass, out username, out error))
						{
							// Perform Windows Logoff
							mSessionManager.Logoff(username, robotGroup, null, true);
						}
						else
						{
							Loggers.Warn("Credential error - " + error + " Will terminate Runtime without logging user off Windows.");
							Process process = ProcessHelper.GetRuntimeProcess();
							if (process == null)
							{
								Loggers.Debug("Runtime process not found. No need to terminated Runtime.");
							}
							else
							{
								RuntimeHelper.ShutdownRuntime(process, AppSettings.ShutdownTimeout);
								Loggers.Debug("Terminated Runtime.");
							}
						}
						// Ends this worker thread; the next ScheduleStarted starts a new one.
						break;
					}

					if (!mShouldMonitorScreenUnlock && ProcessHelper.GetRuntimeProcess() != null)
					{
						// Windows Lock screen does not need to be monitored and Runtime is already launched. No work to do.
						Loggers.Debug("Runtime is running and should not monitor Windows screen unlock. No work.");
						continue;
					}

					Loggers.Debug("Scheduler is currently in scheduled time interval.");
					if (mRuntimeLaunchRetry == RuntimeLaunchRetryState.Initialized)
					{
						Loggers.Info("Initial Runtime launch.");
					}
					// A missing runtime needs a launch, subject to the retry gate; a running
					// runtime needs a login only when the screen is locked.
					if (ProcessHelper.GetRuntimeProcess() == null)
					{
						if (!IsRuntimeLaunchAllowed())
						{
							continue;
						}
					}
					else if (!LockScreenHelper.IsScreenLocked())
					{
						// Runtime is running and screen is not locked. Nothing to do.
						continue;
					}

					if (!CredentialHelper.GetRobotCredentials(robotGroup, null, out pwd, out wpm, out encPass, out username, out error))
					{
						Loggers.Error("Credential error - " + error + ".");
						continue;
					}

					mSessionManager.Login(robotGroup, AppSettings.RobotName, username);

					mRuntimeLaunchRetry = RuntimeLaunchRetryState.InRetry;
				}
				catch (Exception e)
				{
					Loggers.Error("Scheduled work processing - error.", e);
				}
				finally
				{
					Loggers.Debug("Scheduled work processing - done.");
					// Every pass through the try ends with this 60-second wait, including continue
					// and caught errors, so skipped passes still pace the loop.
					Thread.Sleep(DEFAULT_INTERVAL_SECS * 1000);
				}
			}
		}
	}
}
