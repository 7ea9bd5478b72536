using System.Windows;
using System.Collections.Generic;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Represents the view model for the StatusMode bar
    /// </summary>
    public class StatusBarViewModel : BindableBase
    {
        /// <summary>
        /// The AutopilotService
        /// </summary>
        private readonly IAutopilotService mAutopilotService;
        #region Fields
        /// <summary>
        /// Gets and sets the current StatusMode
        /// </summary>
        private StatusMode mStatusMode;

        /// <summary>
        /// Gets and sets the message displayed on the status bar.
        /// </summary>
        private string mStatusMessage;

        /// <summary>
        /// Gets and sets the visibility state of the animated indicator.
        /// </summary>
        private bool mShowIndicator;

        /// <summary>
        /// Collection that keeps all the types of messages and their state
        /// </summary>
        private readonly StatusBarMessageStack mStatusBarMessageStack = new StatusBarMessageStack();
        #endregion

        #region Constructors
        /// <summary>
        /// Parameterless constructor for design-time support.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public StatusBarViewModel()
        {
            // Design-time values only. No events are subscribed and the autopilot service is null.
            this.StatusMode = StatusMode.Running;
            this.StatusMessage = "Design time test without injection...";
            this.ShowIndicator = true;
        }

        /// <summary>
        /// Create the StatusBarViewModel
        /// </summary>
        /// <param name="serviceProvider">IDIProxy service instance for properties injection.</param>
        /// <param name="stateChangeService">IStateChangeService instance for injection.</param>
        /// <param name="commandFactory">ICommandFactory service instance for command injection.</param>
        public StatusBarViewModel(
            IDIProvider serviceProvider,
            IStateChangeService stateChangeService,
            ICommandFactory commandFactory,
            IProcessingIndicator processingIndicator,
            IAutopilotService autopilotService) : base(serviceProvider)
        {
            mAutopilotService = autopilotService;

            
            // The event handlers all update the shared message stack, and the visible values are
            // then refreshed from its top.
            stateChangeService.StateChanged += StateChangeService_StateChanged;
            processingIndicator.ShowIndicator += ProcessingIndicator_ShowIndicator;
            processingIndicator.ClearIndicator += ProcessingIndicator_ClearIndicator;
            
            AutopilotCommand = commandFactory.CreateCommand(AutopilotExecute);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the StatusMode
        /// </summary>
        public StatusMode StatusMode
        {
            get
            {
                return mStatusMode;
            }
            set
            {
                mStatusMode = value;
                RaisePropertyChanged(nameof(StatusMode));
            }
        }

        /// <summary>
        /// Gets and sets the message displayed on the status bar.
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return mStatusMessage;
            }
            set
            {
                mStatusMessage = value;
                RaisePropertyChanged(nameof(StatusMessage));
            }
        }

        /// <summary>
        /// Gets and sets the visibility state of the animated indicator.
        /// </summary>
        public bool ShowIndicator
        {
            get
            {
                return mShowIndicator;
            }
            set
            {
                mShowIndicator = value;
                RaisePropertyChanged(nameof(ShowIndicator));
            }
        }

        /// <summary>
        /// Gets the AutoPilot Command
        /// </summary>
        public ICommand AutopilotCommand { get; private set; }


        /// <summary>
        /// Determines whether autopilot is active(whether fake recordings are being displayed in modal dialogs)
        /// </summary>
        public bool IsEnabled => mAutopilotService?.IsEnabled ?? false;
        #endregion

        #region Private Methods
        /// <summary>
        /// Handler for the StateChange event
        /// </summary>
        /// <param name="sender">The service that raised the eve</param>
        /// <param name="e">The event args</param>
        private void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
        {
            // Any shell state other than these three maps to None. The stack then drops the state
            // messages without pushing one.
            switch (e.CurrentState)
            {
                case ShellState.Debugging:
                    StatusMode = StatusMode.Debugging;
                    break;
                case ShellState.DebuggerStarted:
                    StatusMode = StatusMode.Running;
                    break;
                case ShellState.Locked:
                    StatusMode = StatusMode.Modal;
                    break;
                default:
                    StatusMode = StatusMode.None;
                    break;
            }

            // State messages carry no session id and never show the indicator. Modal shows a
            // waiting text, and other modes show the enum name, for example "Debugging".
            mStatusBarMessageStack.Push(new StatusBarMessage(null, StatusMode == StatusMode.Modal ? "Waiting for user response..." : StatusMode.ToString(), StatusMode, false));
            // The values displayed come from the stack top, not from the mode just set. After None
            // the bar shows a remaining Processing message, or Empty.
            UpdateStatus();
        }

        private void ProcessingIndicator_ShowIndicator(object sender, IndicatorEventArgs e)
        {
            // Processing messages are grouped by SessionId so they can be cleared by group. The
            // indicator shows only for non-blocking ones.
            mStatusBarMessageStack.Push(new StatusBarMessage(e.SessionId, e.Message, StatusMode.Processing, !e.Blocking));
            UpdateStatus();
        }

        private void ProcessingIndicator_ClearIndicator(object sender, ClearIndicatorEventArgs e)
        {
            // There are three clear forms: ClearAll empties the stack, no GroupId removes the topmost
            // Processing entry, and a GroupId removes every message with that SessionId.
            if (e.ClearAll)
            {
                mStatusBarMessageStack.Clear();
            }
            else if (string.IsNullOrWhiteSpace(e.GroupId))
            {
                // This guard is needed because Pop on an empty Stack throws
                // InvalidOperationException.
                var aboveProcessing = new Stack<StatusBarMessage>();
                while (mStatusBarMessageStack.Count > 0 && mStatusBarMessageStack.Peek().StatusMode != StatusMode.Processing)
                {
                    aboveProcessing.Push(mStatusBarMessageStack.Pop());
                }
                if (mStatusBarMessageStack.Count > 0)
                {
                    mStatusBarMessageStack.Pop();
                }
                while (aboveProcessing.Count > 0)
                {
                    mStatusBarMessageStack.Push(aboveProcessing.Pop());
                }
            }
            else
            {
                mStatusBarMessageStack.RemoveBySessionId(e.GroupId);
            }

            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // An empty stack shows StatusBarMessage.Empty.
            StatusBarMessage currentMessage = mStatusBarMessageStack.Count == 0 ? StatusBarMessage.Empty : mStatusBarMessageStack.Peek();
            StatusMode = currentMessage.StatusMode;
            StatusMessage = currentMessage.Message;
            ShowIndicator = currentMessage.ShowIndicator;
        }
        #endregion
        /// <summary>
        /// Handles the event for Autopilot
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        protected internal void AutopilotExecute(object parameter)
        {
            mAutopilotService.ShowWindow(true);
        }
    }
}
