/*
 * Starts the project in the runtime, then blocks on a one-button prompt until the user stops the
 * run or the debugger reports that it stopped. A StateChanged handler is subscribed in the
 * constructor and removed in Dispose. It shares the mIsWaiting and mShouldStop flags with Execute.
 * When the run ends while the prompt is up, the handler clears mShouldStop and cancels the prompt,
 * so Execute skips its own Stop call.
 */
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.Design.Services;
using System;
using Torrovio.Studio.Exports;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Run.RunProject
{
    [Service(typeof(IRunProjectCapability))]
    public class RunProjectCapability : BaseCapability, IRunProjectCapability, IDisposable
    {
        private readonly IRuntimeService mRuntimeService;
        private IDebuggerService? mDebuggerService;

        private bool mIsWaiting = false;
        private bool mShouldStop;

        public RunProjectCapability(IDIProvider diProvider,
                                    IRuntimeService runtimeService,
                                    IDebuggerService debuggerService) : base(diProvider)
        {
            mRuntimeService = runtimeService;
            mDebuggerService = debuggerService;
            mDebuggerService.StateChanged += DebuggerService_StateChanged;
        }

        public void Dispose()
        {
            // The null check makes a second Dispose call do nothing.
            if (mDebuggerService is not null)
            {
                mDebuggerService.StateChanged -= DebuggerService_StateChanged;
                mDebuggerService = null;
            }
        }

        public override void Execute()
        {
            mRuntimeService.Start(true);

            // Set before prompting so that a Stopped event during the wait is recognised.
            // mShouldStop assumes the user will end the run until the handler clears it.
            mIsWaiting = true;
            mShouldStop = true;
            AutopilotController.GetUserChoice("Running the project...", new string[] { "Stop run" });
            mIsWaiting = false;

            if (!IsCanceled)
            {
                AutopilotController.AddResponse("Ran the project.");
            }

            // The run is stopped only when it did not end by itself. IsRunning is checked so a run
            // that finished meanwhile is not stopped twice.
            if (mShouldStop)
            {
                mShouldStop = false;
                if (mRuntimeService.IsRunning)
                {
                    mRuntimeService.Stop();
                }
            }
        }

        private void DebuggerService_StateChanged(object sender, DebuggerStateChangeEventArgs e)
        {
            // Events outside the wait window are ignored, so a stop after Execute returns does not
            // cancel an unrelated prompt.
            if (mIsWaiting && e.CurrentState == DebuggerState.Stopped)
            {
                mShouldStop = false;
                AutopilotController.CancelUserInput();
            }
        }
    }
}
