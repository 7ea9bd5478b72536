/*
 * Runs connected setup steps on a background task while a DownloadManager watches for downloads to
 * begin, then waits for those downloads and reports how they ended. The fitting methods expose a
 * Setup event port plus the downloadStartTime, timeout, fileList and Result values. DoCustomWork
 * resets the outputs, resolves the two times, and hands FireSetupEvent to the manager as the
 * action to run. The setup task and DoCustomWork share only the mSetupStepsComplete flag.
 */
using System;
using System.ComponentModel;
using Torrovio.UIAutomation;
using RaltaRix.Automation;
using RaltaRix.Design;
using System.Collections;
using System.Reflection;
using System.Threading.Tasks;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase.ConnectableHosts;

/// <summary>
/// T needs a public parameterless constructor and one that accepts the download list, because
/// DoCustomWork builds T both ways through Activator.
/// </summary>
public class WaitForDownloadsHostBase<T> : ConnectableWorker where T: notnull
{
	private const string ClassName = nameof(WaitForDownloadsHostBase<T>);
	private const int DEFAULT_DOWNLOADSTARTTIME = 5000;
	private const int DEFAULT_TIMEOUT = 30000;

	/// <summary>
	/// FireSetupEvent sets this on the setup task, and DoCustomWork reads it after the start wait.
	/// Each run resets it to false.
	/// </summary>
	private bool mSetupStepsComplete;

	public event ExecutionEventHandler SetupStarted;

	[DefaultValue(DEFAULT_DOWNLOADSTARTTIME)]
	public int downloadStartTime { get; set; } = DEFAULT_DOWNLOADSTARTTIME;

	[DefaultValue(DEFAULT_TIMEOUT)]
	public int timeout { get; set; } = DEFAULT_TIMEOUT;

	public T fileList { get; }
	public WaitForDownloadsResult Result { get; private set; }

	protected override void CreateExtraHeaderFittings()
	{
		// Relies on the base class having already created at least one header fitting.
		HeaderFittings[0].DisplayName = "WaitForDownloads";
		// The event is looked up by its name string, so renaming SetupStarted also means changing
		// this literal.
		EventInfo eventInfo = GetType().GetEvent("SetupStarted", BindingFlags.Instance | BindingFlags.Public);

		ExecutionFitting setupFitting = new ExecutionFitting(
			displayName: "Setup",
			inComponentIdentity: ComponentIdentity.Empty,
			inMember: null,
			outComponentIdentity: UniqueId,
			outMember: eventInfo,
			serviceProvider: Site) { HideInPort = true };

		HeaderFittings.Add(setupFitting);
	}

	protected override void CreateDataFittings()
	{
		PropertyInfo property = GetType().GetProperty(nameof(downloadStartTime), BindingFlags.Instance | BindingFlags.Public);
		// defaultSet is true only when the value differs from its constant. For example, a
		// downloadStartTime of 8000 against 5000 gives true.
		EditableFitting fitting = new EditableFitting(uniqueHostID: UniqueId, info: property, fittingEditStyle: FittingEditStyle.NoInitialization, name: nameof(downloadStartTime), displayName: nameof(downloadStartTime), defaultSet: (downloadStartTime != DEFAULT_DOWNLOADSTARTTIME), serviceProvider: Site) { HideOutPort = true };
		BodyFittings.Add(fitting);

		property = GetType().GetProperty(nameof(timeout), BindingFlags.Instance | BindingFlags.Public);
		fitting = new EditableFitting(uniqueHostID: UniqueId, info: property, fittingEditStyle: FittingEditStyle.NoInitialization, name: nameof(timeout), displayName: nameof(timeout), defaultSet: (timeout != DEFAULT_TIMEOUT), serviceProvider: Site) { HideOutPort = true };
		BodyFittings.Add(fitting);

		property = GetType().GetProperty(nameof(fileList), BindingFlags.Instance | BindingFlags.Public);
		// fileList and Result are output-only: their in ports are hidden and their defaultSet is
		// false.
		fitting = new EditableFitting(uniqueHostID: UniqueId, info: property, fittingEditStyle: FittingEditStyle.Required, name: nameof(fileList), displayName: nameof(fileList), false, serviceProvider: Site) { HideInPort = true };
		BodyFittings.Add(fitting);

		property = GetType().GetProperty(nameof(Result), BindingFlags.Instance | BindingFlags.Public);
		fitting = new EditableFitting(uniqueHostID: UniqueId, info: property, fittingEditStyle: FittingEditStyle.NoInitialization, name: nameof(Result), displayName: nameof(Result), false, serviceProvider: Site) { HideInPort = true };
		BodyFittings.Add(fitting);
	}

	protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
	{
		const string methodName = nameof(WaitForDownloadsHostBase<T>) + "." + nameof(DoCustomWork);
		// Any other instance, including null, throws before any output is written.
		if (instance is not DownloadManager downloadManager)
			throw new ArgumentException("Cannot access DownloadManager object.");

		Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, this, $"{methodName}: Initializing WaitForDownloads");
		mSetupStepsComplete = false;
		//Setup default return values
		outputValueHash[nameof(this.fileList)] = Activator.CreateInstance<T>();
		outputValueHash[nameof(Result)] = WaitForDownloadsResult.NoDownloadStarted;

		//
		// Validate that setup steps exist
		// 
		if (SetupStarted is null)
		{
			Diagnostic.TraceError(
				TraceCategory.AUTOMATION,
				this,
				$"{methodName}: No Setup steps have been defined.");
			// With no setup handlers the run ends here, with the default outputs and no waiting.
			return;
		}

		//
		// Get the configuration values for start time and timeout, or retrieve the port values
		//
		int startTime = (int)(inputValueHash.ContainsKey(nameof(downloadStartTime)) ? inputValueHash[nameof(downloadStartTime)] : this.downloadStartTime);
		int timeoutValue = (int)(inputValueHash.ContainsKey(nameof(timeout)) ? inputValueHash[nameof(timeout)] : this.timeout);

		// Task.Run puts the setup steps on a thread-pool thread, concurrent with the manager's
		// wait. startTime is the window reported in the warnings below when nothing starts.
		var fileList = downloadManager.WaitForDownloadsToStart(
			startTime: startTime,
			performSetup: () => Task.Run(() => FireSetupEvent(e)));

		outputValueHash[nameof(this.fileList)] = Activator.CreateInstance(typeof(T), fileList);

		//
		// Check if setup completed
		//

		if (!mSetupStepsComplete)
		{
			// The flag is still false if the handlers had not returned or threw. That case is only
			// logged, and the run goes on.
			Diagnostic.TraceWarning(
				TraceCategory.AUTOMATION,
				this,
				$"{methodName}: Setup did not complete in {startTime}ms.  Continuing.");
		}

		//
		// Check if any files were downloaded
		//

		if (fileList.Count == 0)
		{
			Diagnostic.TraceWarning(
				TraceCategory.AUTOMATION,
				this,
				$"{methodName}: No downloads started in {startTime}ms.  Exiting.");
			// An empty list leaves Result as NoDownloadStarted.
			return;
		}

		//
		// Wait for downloads to complete 
		//

		switch (DownloadMonitor.WaitForCompletion(fileList, timeoutValue))
		{
			// A download still running when timeoutValue ms elapse is reported as TimedOut. A
			// state not listed here leaves NoDownloadStarted in place.
			case RunningState.Running:
				outputValueHash[nameof(Result)] = WaitForDownloadsResult.TimedOut;
				break;

			case RunningState.Frozen:
				outputValueHash[nameof(Result)] = WaitForDownloadsResult.Interrupted;
				break;

			case RunningState.Completed:
				outputValueHash[nameof(Result)] = WaitForDownloadsResult.Completed;
				break;
		}

		Diagnostic.TraceVerbose(
			TraceCategory.AUTOMATION,
			this,
			$"{methodName}: Finished waiting for downloads.  Result is {outputValueHash[nameof(Result)]}");
	}

	/// <summary>
	/// Runs on the task started in DoCustomWork, so it executes concurrently with the download
	/// manager's wait.
	/// </summary>
	private void FireSetupEvent(ExecutionEventArgs e)
	{
		const string methodName = nameof(WaitForDownloadsHostBase<T>) + "." + nameof(FireSetupEvent);

		Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, this, $"{methodName}: Calling setup steps");

		//Execute the setup steps
		ExecutionEventArgs newArgs = new ExecutionEventArgs(e.KeyContainer, e.LocalStack, e);
		// The child args stay registered only while the handlers run. The finally unregisters them
		// even when a handler throws, and in that case mSetupStepsComplete stays false.
		mExecutionTracker.RegisterArgs(newArgs);
		try
		{
			SetupStarted.Invoke(this, newArgs);
			mSetupStepsComplete = true;
			Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, this, $"{methodName}: Setup completed.  Waiting for downloads.");
		}
		finally
		{
			mExecutionTracker.UnregisterArgs(newArgs);
		}

	}
}
