using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// The adapter of a Windows application: it starts the application (or monitors it) as <see cref="StartMethod"/>
	/// says, and makes the targets of its windows through the process.
	/// </summary>
	public class WindowsAdapter : WindowsAdapterBase
	{
		private const int VisibilityPollInterval = 100;

		private Timer mMonitorTimer;

		#region Start properties
		[DefaultValue("")]
		public virtual string Path { get; set; } = string.Empty;

		[DefaultValue("")]
		public virtual string Arguments { get; set; } = string.Empty;

		[DefaultValue("")]
		public virtual string WorkingDirectory { get; set; } = string.Empty;

		/// <summary>
		/// The path of the program the started one launches in turn (a launcher's target), empty if it is the same.
		/// </summary>
		[DefaultValue("")]
		public virtual string TargetPath { get; set; } = string.Empty;

		[DefaultValue(WindowsProcessStartMethod.Start)]
		public virtual WindowsProcessStartMethod StartMethod { get; set; } = WindowsProcessStartMethod.Start;

		/// <summary>
		/// Whether the designer resolves Path, WorkingDirectory and TargetPath against the project.
		/// </summary>
		[DefaultValue(true)]
		public virtual bool ResolvePath { get; set; } = true;
		#endregion

		protected override IAutopilotInfoProvider CreateDefaultAutopilotInfoProvider()
		{
			return new WindowsAutopilotInfoProvider(this);
		}

		/// <summary>
		/// Starts the application, or, monitoring all, takes in every process of its program as it appears.
		/// </summary>
		protected override bool StartAdapter()
		{
			if (StartMethod != WindowsProcessStartMethod.MonitorAll)
			{
				StartProcess();
			}
			else
			{
				int interval = IdleTimeout > 0 ? IdleTimeout : VisibilityPollInterval;
				mMonitorTimer = new Timer(state => MonitorProcesses(), null, 0, interval);
			}
			return true;
		}

		/// <summary>
		/// Takes in the running processes of the adapter's program that it does not have yet.
		/// </summary>
		protected virtual void MonitorProcesses()
		{
			string programName = System.IO.Path.GetFileNameWithoutExtension(Path ?? string.Empty);
			if (programName.Length == 0)
				return;

			foreach (Process running in Process.GetProcessesByName(programName))
			{
				lock (Processes.SyncRoot)
				{
					if (ContainsProcess(running.Id))
						continue;

					WindowsProcess process = new WindowsProcess(this);
					process.Initialize(this, running);
					AddProcess(process);
				}
			}
		}

		public override void Stop()
		{
			Timer timer = Interlocked.Exchange(ref mMonitorTimer, null);
			if (timer != null)
				timer.Dispose();

			base.Stop();
		}

		/// <summary>
		/// Starts the application and takes its process into the adapter.
		/// </summary>
		protected virtual WindowsProcess StartProcess()
		{
			WindowsProcess process = new WindowsProcess(this);
			if (Site != null)
				Site.Container?.Add(process);

			if (!process.Start(StartMethod, Path, Arguments, WorkingDirectory, TargetPath, StartTimeout))
				throw new ProcessStartTimeoutException($"{FriendlyName}: {Path} did not start within {StartTimeout} ms.");

			AddProcess(process);
			return process;
		}

		/// <summary>
		/// Waits until a window of the adapter's processes is visible; false if none is within the start timeout.
		/// </summary>
		public virtual bool WaitForVisibility()
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < StartTimeout)
			{
				foreach (IWindowsProcess process in Processes)
				{
					foreach (IWindow window in process.Windows)
					{
						if (window.Visible)
							return true;
					}
				}
				Thread.Sleep(VisibilityPollInterval);
			}
			return false;
		}

		/// <summary>
		/// Waits until the application takes input: each process must go idle within the timeouts (seconds).
		/// </summary>
		/// <exception cref="TimeoutException">A process did not go idle.</exception>
		public virtual void AssureIsInteractable(int lastCompellingEventTimeout, int maxIdleTimeout)
		{
			int timeout = Math.Max(lastCompellingEventTimeout, maxIdleTimeout) * 1000;
			foreach (IWindowsProcess process in Processes)
			{
				if (!process.HasExited && !process.WaitForInteractable(timeout))
					throw new TimeoutException($"{FriendlyName}: process {((IProcessIdProvider)process).Pid} did not become interactable within {timeout} ms.");
			}
		}
	}
}
