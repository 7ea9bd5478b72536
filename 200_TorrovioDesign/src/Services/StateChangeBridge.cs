/*
 * Turns the state change service's shell state changes into three events: default, designing and
 * running or debugging. The subscription is made in the constructor and kept for the object's
 * lifetime.
 */
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
    [Service(typeof(IStateChangeBridge), ServiceType.Global, SupportedContainers.Studio)]
    public class StateChangeBridge : IStateChangeBridge
    {
        #region Fields

        private readonly IStateChangeService mStateChangeService;

        public event EventHandler StateChangeDefault;
        public event EventHandler StateChangeDesigning;
        public event EventHandler StateChangeRunningDebugging;

        #endregion

        #region Construction

        public StateChangeBridge(IStateChangeService stateChangeService)
        {
            mStateChangeService = stateChangeService;
            mStateChangeService.StateChanged += StateChangeService_StateChanged;
        }

        #endregion

        #region Implementation

        private void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
        {
            // Maps Unknown and Initialized to StateChangeDefault, Idle to StateChangeDesigning,
            // and DebuggerLaunching or DebuggerStarted to StateChangeRunningDebugging. Any other
            // state raises nothing, and the events always carry this bridge as sender with empty
            // args.
            switch (e.CurrentState)
            {
                case ShellState.Unknown:
                case ShellState.Initialized:
                    {
                        StateChangeDefault?.Invoke(this, EventArgs.Empty);
                        break;
                    }

                case ShellState.Idle:
                    {
                        StateChangeDesigning?.Invoke(this, EventArgs.Empty);
                        break;
                    }

                case ShellState.DebuggerLaunching:
                case ShellState.DebuggerStarted:
                    {
                        StateChangeRunningDebugging?.Invoke(this, EventArgs.Empty);
                        break;
                    }
            }
        }

        #endregion
    }
}
