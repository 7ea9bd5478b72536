/*
 * Runs one dump job: starts the debugger for a target process, blocks until the debugger exits,
 * and publishes any dump paths to the shared result list that CollectionTask reads on completion.
 * mDebuggerService is non-null only while StartTask runs, which is how CancelTask knows whether an
 * exit message can still be sent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.IPC;
using Torrovio.Diagnostics.ProcessService.Services;
using Torrovio.Shared;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.Common.IPC;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.ProcessService.Tasks
{
	[Service(typeof(ProcessTask), ServiceType.PerServiceRequest)]
	class ProcessTask : DiagnosticTask
	{
		private const string CLASS_NAME = nameof(ProcessTask);

		private readonly DumpTaskProcess mDumpTaskProcess;
		/// <summary>
		/// Resolved at the start of each StartTask run and nulled when it ends.
		/// </summary>
		private ITorrovioDebuggerService mDebuggerService;
		private readonly IDIContainer mContainer;
		private readonly IProcessServiceSettingsService mServiceSettings;

		public int TaskId { get => mDumpTaskProcess.Id; }

		internal DumpMode DumpMode => mDumpTaskProcess.DumpMode;

		public ProcessTask(DumpTaskProcess dumpTaskProcess, ITaskResultService taskResultService,
			IDIContainer diContainer, IFileLoggerService fileLoggerService)
			: base(taskResultService, fileLoggerService)
		{
			mServiceSettings = diContainer.GetInstance<IProcessServiceSettingsService>();
			mContainer = diContainer;
			mDumpTaskProcess = dumpTaskProcess;
			Result = new List<string>();
		}


		/// <summary>
		/// Blocks the calling thread for the whole debugger session; with DumpOnCrash that lasts
		/// until the target crashes or a cancel makes the debugger exit.
		/// </summary>
		public override void StartTask(CancellationToken cancelToken)
		{
			Status = TaskStatus.Running;
			mDebuggerService = mContainer.GetInstance<ITorrovioDebuggerService>();
	

			// Clear any existing files if we are retrying this task (the CollectionTask is already running and has started to copy)
			if (TaskResultService.TaskResults(this).Count > 0)
			{
				TaskResultService.TaskResults(this).Clear();
				mDumpTaskProcess.DumpPaths.Clear();
			}

			switch (mDumpTaskProcess.DumpMode)
			{
				case DumpMode.DumpNow:
					mFileLoggerService.Info($"{CLASS_NAME}: Capture dump for process '{mDumpTaskProcess.Name}' with id '{mDumpTaskProcess.Id}'", logToConsole: true);
					break;
				case DumpMode.DumpOnCrash:
					mFileLoggerService.Info($"{CLASS_NAME}: Waiting for process '{mDumpTaskProcess.Name}' with id '{mDumpTaskProcess.Id}' to crash", logToConsole: true);
					break;
			}

			// Dumps go to the same DiagnosticsDumpLocation that CollectionTask later gathers and
			// zips.
			mDebuggerService.StartDebugger(mDumpTaskProcess, mServiceSettings.DiagnosticsDumpLocation);
			mFileLoggerService.Debug($"{CLASS_NAME}: Debugger has been started: '{this}'", logToConsole: false);

			WaitForDebuggerExit();
			mFileLoggerService.Debug($"{CLASS_NAME}: Debugger has exited: '{this}'", logToConsole: false);

			// Paths are appended only when at least one dump was captured; otherwise the result
			// list stays empty and only an info message is logged.
			if (mDumpTaskProcess?.DumpPaths != null && mDumpTaskProcess.DumpPaths.Count > 0)
			{
				mFileLoggerService.Debug($"{CLASS_NAME}: Dump captured for process '{mDumpTaskProcess.Name}' with id '{mDumpTaskProcess.Id}'", logToConsole: true);
				mFileLoggerService.Debug($"ProcessTask: DumpPaths: {String.Join(",", mDumpTaskProcess.DumpPaths)}'", logToConsole: true);
				
				TaskResultService.TaskResults(this).AddRange(mDumpTaskProcess.DumpPaths);
			}
			else if (mDumpTaskProcess != null)
			{
				mFileLoggerService.Info($"Did not capture a dump for '{mDumpTaskProcess.Name}' with id '{mDumpTaskProcess.Id}', Review log for more details.", logToConsole: true);
			}
			if (Status == TaskStatus.Running) { 
				// Was not canceled or errored out
				Status = TaskStatus.Succeeded ;
			}
			// Nulling here makes a later CancelTask a logged no-op.
			mDebuggerService = null;
		}

		/// <summary>
		/// Asks the running debugger to exit without dumping, which releases WaitForDebuggerExit;
		/// StartTask then leaves the Canceled status unchanged.
		/// </summary>
		public override void CancelTask()
		{
			if (mDebuggerService == null)
			{
				mFileLoggerService.Info($"{CLASS_NAME}: Debugger has already exited. Can't cancel Process Task: '{this}'", logToConsole: false);
				return;
			}
			mFileLoggerService.Info($"{CLASS_NAME}: Process Task has been cancelled: '{this}'", logToConsole: false);
			var exitMessage = new GenerateDumpMessage()
			{
				ShouldDumpNow = false,
				ExitDebugger = true,
			};
			if (mDebuggerService != null)
			{
				mFileLoggerService.Debug($"ProcessTask: Sending 'exit' message to the debugger", logToConsole: false);
				mDebuggerService?.SendMessage(MessageType.GenerateDump, IpcSerialize.ToJson(exitMessage));
			}
			Status = TaskStatus.Canceled;
		}


		/// <summary>
		/// Wait for the debugger to exit
		/// </summary>
		private void WaitForDebuggerExit()
		{
			// Waits only while the debugger runs; Reset then clears the event either way so the
			// next run starts unsignaled.
			if (mDebuggerService.IsDebuggerRunning)
			{
				mDebuggerService.DebuggerExitEvent.WaitOne();
			}
			mDebuggerService.DebuggerExitEvent.Reset();
		}
		public override string ToString()
		{
			return $"Generate dump of process: {mDumpTaskProcess}";
		}

		private void OnMessageReceived(object sender, System.EventArgs args)
		{
		}

		private void OnDebuggerExited(object sender, System.EventArgs args)
		{
		}
	}

}
