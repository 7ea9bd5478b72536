/*
 * Listens in the background for a named event tied to this process, and terminates the runtime
 * with code -1 when the wait ends without a state change. StopListening and Dispose signal the
 * cancel handle passed to that wait.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Runtime.Core.Services;

[Service(typeof(IExternalShutdownService), ServiceType.GloballyShared, SupportedContainers.Robot)]
public class ExternalShutdownService(ITaskRunner taskRunner, IWaitService waitService, IRuntimeTerminationService terminationService) : IExternalShutdownService, IStartupInitialization, IDisposable
{
	private readonly ITaskRunner mTaskRunner = taskRunner;

	private readonly IWaitService mWaitService = waitService;

	private readonly IRuntimeTerminationService mTerminationService = terminationService;

	private ManualResetEventSlim mCancelHandle = new ManualResetEventSlim(initialState: false);

	public void Initialize()
	{
		mTaskRunner.Run(delegate
		{
			int id = Process.GetCurrentProcess().Id;
			// The name is unique per process: for process id 4242 it is torrovio-runtime-4242.
			mWaitService.WaitForNamedEvent($"{RuntimeConsts.TERMINATE_EVENT_PREFIX}{id}", mCancelHandle.WaitHandle, out var stateChange);
			if (!stateChange)
			{
				mTerminationService.Terminate(-1);
			}
		});
	}

	[ExcludeFromCodeCoverage]
	public void StopListening()
	{
		mCancelHandle?.Set();
	}

	[ExcludeFromCodeCoverage]
	public void Dispose()
	{
		mCancelHandle?.Set();
		// Clearing the handle makes a later StopListening or Dispose a no-op through the
		// null-conditional call.
		mCancelHandle = null;
	}
}
