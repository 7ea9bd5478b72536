/*
 * Stops robot runtime processes, either by killing them outright or, for the two legacy process
 * names, by first signalling a per-process named shutdown event and waiting for exit. The public
 * ShutdownRuntime picks the path through ShouldTryGracefulShutdown and calls the private overload
 * to signal and poll. When that overload does not confirm the process is gone, it falls back to
 * KillRuntime with child termination. Errors while killing or shutting down are logged rather than
 * rethrown, but a null process throws ArgumentNullException.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Torrovio.RpaService.Common
{
	public static class RuntimeHelper
	{
		/// <summary>
		/// Lists the current and both legacy runtime process names; RuntimeProcessNames hands out
		/// this same array instance, so writing into it changes the names for every caller.
		/// </summary>
		private static readonly string[] mRuntimeProcesses = new string[] { RUNTIME_PROCESS, RUNTIME_PROCESS_LEGACY, RUNTIME_PROCESS_LEGACY64 };
		/// <summary>
		/// The {0} placeholder is filled with the runtime's process ID, so each runtime process has
		/// its own event name.
		/// </summary>
		private const string EXTERNAL_SHUTDOWN_EVENT = "RaltaRixRuntimeShutdownEvent_{0}";		// don't change this, old runtimes have hardcoded value
		private const string RUNTIME_PROCESS = "Torrovio.RobotRuntime";
		private const string RUNTIME_PROCESS_LEGACY = "RaltaRix.Runtime";
		private const string RUNTIME_PROCESS_LEGACY64 = "RaltaRix.Runtime64";

		public static string[] RuntimeProcessNames
		{
			get
			{
				return mRuntimeProcesses;
			}
		}

		public static void KillRuntime(Process runtimeProcess, bool terminateChildProcesses)
		{
			if (runtimeProcess == null)
				throw new ArgumentNullException("runtimeProcess");
			Loggers.Info(String.Format("Forcibly killing Runtime, process ID '{0}', terminate child process '{1}'.",
				runtimeProcess.Id, terminateChildProcesses));
			if (runtimeProcess.HasExited)
			{
				Loggers.Info(String.Format("Runtime process with ID '{0}' has already exited.", runtimeProcess.Id));
				return;
			}
			try
			{
				// With child termination, ProcessHelper.KillTreeByName gets both the process ID
				// and its name; otherwise only this one process is killed.
				if (terminateChildProcesses)
					ProcessHelper.KillTreeByName(runtimeProcess.Id, runtimeProcess.ProcessName);
				else
					runtimeProcess.Kill();
			}
			catch (Exception ex)
			{
				Loggers.Error("Exception thrown while killing Runtime.", ex);
			}
		}

		public static void ShutdownRuntime(Process runtimeProcess, int secondsBeforeHardKill)
		{
			if (runtimeProcess == null)
				throw new ArgumentNullException("runtimeProcess");
			try
			{
				if (ShouldTryGracefulShutdown(runtimeProcess))
				{
					// Converts seconds to the milliseconds WaitForExit expects, so 30 becomes
					// 30000; a negative value becomes -1, which WaitForExit treats as an unbounded
					// wait.
					int processExitTimeout = (secondsBeforeHardKill >= 0) ? secondsBeforeHardKill * 1000 : -1;
					Loggers.Info(String.Format("Gracefully shutting down Runtime, will wait '{0}' seconds before forcibly " +
						"killing Runtime. Session ID '{1}', Process ID '{2}'.",
						secondsBeforeHardKill, runtimeProcess.SessionId, runtimeProcess.Id));
					bool cleanExit;
					// A true result means no process with this name and ID was found any more, so
					// no kill is needed; cleanExit is not used for this decision.
					if (ShutdownRuntime(runtimeProcess, processExitTimeout, out cleanExit))
						return;
				}
				Loggers.Info(String.Format("Force killing Runtime. Session ID '{0}', Process ID '{1}'.",
					runtimeProcess.SessionId, runtimeProcess.Id));
				KillRuntime(runtimeProcess, true);
			}
			catch (Exception ex)
			{
				Loggers.Error("Exception thrown while shutting down Runtime.", ex);
			}
		}

		/// <summary>
		/// Only the two legacy names take the event path; the current runtime name always goes
		/// straight to a forced kill.
		/// </summary>
		private static bool ShouldTryGracefulShutdown(Process runtimeProcess)
		{
			if (runtimeProcess == null)
				throw new ArgumentNullException("runtimeProcess");
			return runtimeProcess.ProcessName == RUNTIME_PROCESS_LEGACY ||
				runtimeProcess.ProcessName == RUNTIME_PROCESS_LEGACY64;
		}

		private static bool ShutdownRuntime(Process runtimeProcess, int processExitTimeout, out bool cleanExit)
		{
			// Taken before signalling so that the polling deadline below counts processExitTimeout
			// from the very start, including time already spent in WaitForExit.
			DateTime startTime = DateTime.Now;
			// pulse the event so the runtime shuts down cleanly
			try
			{
				// Any failure to open or pulse the event is swallowed, and the method still goes
				// on to wait and poll.
				using (InteropHelper.Kernel32.Win32Event eventHandle = new InteropHelper.Kernel32.Win32Event())
				{
					eventHandle.Open(String.Format(EXTERNAL_SHUTDOWN_EVENT, runtimeProcess.Id));
					eventHandle.Pulse();
				}
			}
			catch {}
			// Id and ProcessName are copied before waiting because ProcessName cannot be read once
			// the process has exited; the polling loop matches on both.
			int runtimeId = runtimeProcess.Id;
			string runtimeName = runtimeProcess.ProcessName;
			// wait until the runtime goes away
			try
			{
				cleanExit = !runtimeProcess.WaitForExit(processExitTimeout);		// a return value of false indicates that no process exited within the specified time
			}
			catch
			{
				cleanExit = false;
			}
			// make sure that the runtime really stopped (can happen if the was an exception while shutting down)
			bool success = false;
			// Rescans every 100 ms; success stays true only when no process with the same name and
			// ID is found.
			while (!success)
			{
				success = true;
				foreach (Process pr in Process.GetProcessesByName(runtimeName))
				{
					if (pr.Id == runtimeId)
					{
						success = false;
						break;
					}
				}
				// The deadline is checked after each scan, so at least one scan always happens.
				// With -1 ms the deadline is already past, so there is exactly one scan; with 5000
				// ms polling continues until 5 s after startTime.
				if (startTime.AddMilliseconds(processExitTimeout) < DateTime.Now)
					break;
				Thread.Sleep(100);
			}
			return success;
		}
	}
}
