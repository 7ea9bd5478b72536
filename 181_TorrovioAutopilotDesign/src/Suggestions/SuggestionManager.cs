/*
 * Keeps the Autopilot suggestion list in step with Studio. Initialize hooks RefreshSuggestions to
 * designer, workspace, Autopilot, capability, interrogation, debugger and server-connection
 * events. Each refresh asks the global factory for every suggestion, keeps those the context
 * service says can execute, and sorts them by ascending priority. The result is handed to the
 * Autopilot controller. A refresh is skipped while a capability is running or while Autopilot is
 * inactive, and nothing is sent when no suggestion passes the filter.
 */
using System.Linq;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions
{
    /// <inheritdoc/>
    [Service(typeof(ISuggestionManager), ServiceType.Transient)]
    public class SuggestionManager : ISuggestionManager, IStartupInitialization
    {
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IGlobalSuggestionFactory mSuggestionFactory;
        private readonly IAutopilotController mAutopilotController;
        private readonly ICapabilityExecutor mCapabilityExecutor;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IGlobalInterrogationController mGlobalInterrogationController;
        private readonly IAutopilotContextService mAutopilotContextService;
        private readonly IDebuggerService mDebuggerService;
        private readonly IServerConnectionService mServerConnectionService;

        /// <summary>
        /// Initializes a new instance of the <see cref="SuggestionManager"/> class.
        /// </summary>
        /// <param name="designerIndexService">The designer index service.</param>
        /// <param name="suggestionFactory">The suggestion factory.</param>
        /// <param name="autopilotController">The autopilot controller.</param>
        /// <param name="capabilityExecutor">The capability executor.</param>
        /// <param name="workspaceIndexService">The workspace index service.</param>
        /// <param name="globalInterrogationController">The global interrogation controller.</param>
        /// <param name="autopilotContextService">The autopilot context service.</param>
        /// <param name="debuggerService">The debugger service.</param>
        /// <param name="serverConnectionService">The server connection service.</param>
        public SuggestionManager(
            IDesignerIndexService designerIndexService,
            IGlobalSuggestionFactory suggestionFactory,
            IAutopilotController autopilotController,
            ICapabilityExecutor capabilityExecutor,
            IWorkspaceIndexService workspaceIndexService,
            IGlobalInterrogationController globalInterrogationController,
            IAutopilotContextService autopilotContextService,
            IDebuggerService debuggerService,
            IServerConnectionService serverConnectionService)
        {
            mDesignerIndexService = designerIndexService;
            mSuggestionFactory = suggestionFactory;
            mAutopilotController = autopilotController;
            mCapabilityExecutor = capabilityExecutor;
            mWorkspaceIndexService = workspaceIndexService;
            mGlobalInterrogationController = globalInterrogationController;
            mAutopilotContextService = autopilotContextService;
            mDebuggerService = debuggerService;
            mServerConnectionService = serverConnectionService;
        }

        /// <inheritdoc/>
        public void Initialize()
        {
            // Initialize must run only once. The handlers are anonymous lambdas that are never
            // stored, so they cannot be removed, and a second call would make every event trigger
            // two refreshes. Each handler ignores its sender and arguments and simply triggers a
            // full refresh.
            mDesignerIndexService.ActiveDesignerChanged += (_, _) => RefreshSuggestions();
            mDesignerIndexService.DesignerChanged += (_, _) => RefreshSuggestions();
            mDesignerIndexService.DesignerSaved += (_, _) => RefreshSuggestions();
            mAutopilotController.Opened += (_, _) => RefreshSuggestions();
            mAutopilotController.CancellationCompleted += (_, _) => RefreshSuggestions();
            // A refresh after each executed capability lets suggestions that depend on
            // LastExecutedCapability see the new value. The ExecutionInProgress check in
            // RefreshSuggestions defers refreshing while a capability is still running.
            mCapabilityExecutor.CapabilityExecuted += (_, _) => RefreshSuggestions();
            mWorkspaceIndexService.FileRemoved += (_, _) => RefreshSuggestions();
            mWorkspaceIndexService.Opened += (_, _) => RefreshSuggestions();
            mGlobalInterrogationController.InterrogationStarted += (_, _) => RefreshSuggestions();
            mGlobalInterrogationController.InterrogationStopped += (_, _) => RefreshSuggestions();
            mDebuggerService.StateChanged += (_, _) => RefreshSuggestions();
            mServerConnectionService.Connected += (_, _) => RefreshSuggestions();
            mServerConnectionService.Disconnected += (_, _) => RefreshSuggestions();
        }

        /// <inheritdoc/>
        public void RefreshSuggestions()
        {
            if (mCapabilityExecutor.ExecutionInProgress)
            {
                // Do not gather suggestions for the new state until any current capability is complete.
                // This is mainly because some suggestions depend on the last executed capability and
                // data it sent to Autopilot.
                return;
            }

            // While Autopilot is inactive nothing is gathered, so the factories are never queried.
            // The controller's Opened event triggers another refresh later.
            if (!mAutopilotController.IsAutopilotActive)
            {
                return;
            }

            // GetCurrentSuggestions runs immediately, but Where and OrderBy are deferred.
            // CanExecute and the sort therefore run on every enumeration: once for Any, and again
            // if AddSuggestions enumerates the sequence. For example, priorities 150, 105 and 140
            // come out as 105, 140, 150.
            var suggestions = mSuggestionFactory.GetCurrentSuggestions()
                .Where(suggestion => mAutopilotContextService.CanExecute(suggestion)).OrderBy(s => s.Priority);

            // An empty result leaves the controller untouched rather than passing it an empty
            // collection.
            if (suggestions.Any())
            {
                mAutopilotController.AddSuggestions(suggestions);
            }
        }
    }
}
