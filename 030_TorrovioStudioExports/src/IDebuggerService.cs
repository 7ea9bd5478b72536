using System;

namespace Torrovio.Studio.Exports
{
    public delegate void DebuggerStateChangeEventHandler(object sender, DebuggerStateChangeEventArgs e);

    /// <summary>
    /// State of the studio's debugger, as the debugger service works it out from the automation debugger and
    /// the runtime.
    /// </summary>
    public enum DebuggerState
    {
        Inactive,
        Stopped = Inactive,
        Attachable,
        Running,
        Paused
    }

    public class DebuggerStateChangeEventArgs : EventArgs
    {
        public DebuggerStateChangeEventArgs(DebuggerState originalState, DebuggerState currentState)
        {
            OriginalState = originalState;
            CurrentState = currentState;
        }

        public DebuggerState OriginalState { get; }

        public DebuggerState CurrentState { get; }
    }

    /// <summary>
    /// Runs and steps the project, or one automation, under the debugger.
    /// </summary>
    public interface IDebuggerService
    {
        event DebuggerStateChangeEventHandler StateChanged;

        DebuggerState State { get; }

        bool StepBackSupported { get; }

        void Start(bool waitForBreakpoint);

        void Stop();

        void Attach();

        void Detach();

        void Pause();

        void Resume();

        void TestAutomation(string testEnvironmentId, bool enableDebugger);

        void StepInto();

        void StepOver();

        void StepOut();

        void StepBack();

        void RunToLink(string automationId, int linkPartId);

        void RunToBlock(string automationId, string hostId);
    }
}
