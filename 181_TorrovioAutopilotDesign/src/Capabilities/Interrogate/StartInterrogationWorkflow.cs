/*
 * Ensures the designer for a given adapter is open and that the adapter is being interrogated.
 * Execute first records whether the adapter was already running and its scope-qualified name. It
 * then calls OpenAndInterrogate, which skips all work when that adapter's designer is already the
 * active one and the adapter is running. Otherwise it opens the designer on the UI thread and
 * calls EnsureInterrogating under a processing indicator. A failed start that was not cancelled is
 * logged and reported to the user.
 */
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Autopilot.Design.Capabilities.Interrogate
{
    /// <summary>
    /// Autopilot workflow that prepares an application adapter for interrogation.
    /// </summary>
    /// <remarks>
    /// Responsibilities:
    /// - Open the designer for the selected application adapter and start (or join) interrogation of it.
    /// - Skip this when the adapter's designer is already active and the adapter is already running.
    /// - Show an indicator during the operation and report a failure to start to the Autopilot session.
    /// </remarks>
    [Service(typeof(IStartInterrogationWorkflow))]
    public class StartInterrogationWorkflow : BaseWorkflow, IStartInterrogationWorkflow
    {
        /// <summary>
        /// Gets the designer index service used to check for and open designers.
        /// </summary>
        private readonly IDesignerIndexService mDesignerIndexService;
        /// <summary>
        /// Gets the service used to run UI-affinity actions on the main thread.
        /// </summary>
        private readonly IUIThreadInvoker mUIThreadInvoker;
        /// <summary>
        /// Gets the service used to obtain design component instances by identity.
        /// </summary>
        private readonly IComponentDictionaryService mComponentDictionary;
        /// <summary>
        /// Gets the controller used to ensure interrogating of an adapter.
        /// </summary>
        private readonly IGlobalInterrogationController mInterrogationController;
        /// <summary>
        /// Gets the helper that provides scope-qualified component names.
        /// </summary>
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;

        public StartInterrogationWorkflow(IDIProvider diProvider,
            IDesignerIndexService designerIndexService,
            IUIThreadInvoker uiThreadInvoker,
            IComponentDictionaryService componentDictionary,
            IGlobalInterrogationController interrogationController,
            IStudioScopedAutomationHelper studioScopedAutomationHelper) : base(diProvider)
        {
            mDesignerIndexService = designerIndexService;
            mUIThreadInvoker = uiThreadInvoker;
            mComponentDictionary = componentDictionary;
            mInterrogationController = interrogationController;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
        }

        /// <summary>
        /// The logger is resolved from the DI provider on first use and cached in mLogger.
        /// </summary>
        protected ILogger Logger => mLogger ??= DIProvider.GetInstance<ILogger>();
        private ILogger mLogger;

        /// <summary>
        /// Gets whether the adapter was already running.
        /// </summary>
        /// <remarks>
        /// It is updated each time <see cref="StartInterrogationWorkflow"/> runs.
        /// </remarks>
        public bool AdapterAlreadyRunning { get; private set; }

        /// <summary>
        /// Gets the scope-qualified name of the adapter that was interrogated.
        /// </summary>
        public string QualifiedAdapterName { get; private set; }

        /// <summary>
        /// Gets whether interrogation started.
        /// </summary>
        /// <remarks>
        /// This is true if interrogation was started or joined, or if the adapter's designer was already active
        /// and the adapter was already running. False if starting interrogation was aborted.
        /// </remarks>
        public bool InterrogationStarted { get; private set; }

        /// <inheritdoc/>
        public override void Execute(params object[] inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }

            if (inputs.Length != 1)
            {
                throw new ArgumentOutOfRangeException("Unexpected number of inputs");
            }

            // Exactly one input is required: the adapter's ComponentIdentity, which is cast
            // directly.
            var adapterId = (ComponentIdentity)inputs[0];

            var adapter = mComponentDictionary.GetDesignComponent(adapterId, true);

            // Captured before OpenAndInterrogate runs, which reads it to decide whether any work
            // is needed. It therefore reflects the state before this run.
            AdapterAlreadyRunning = adapter.IsRunning;
            QualifiedAdapterName = mStudioScopedAutomationHelper.GetScopeQualifiedName(adapterId.ToString());

            // Startup is counted as successful when it was skipped, started or joined. Only
            // StartedAndFailed counts as a failure.
            InterrogationStarted = OpenAndInterrogate(adapterId);

            // A cancellation suppresses the failure log and message even when startup failed.
            if (IsCanceled)
            {
                return;
            }

            if(InterrogationStarted)
            {
                return;
            }

            // Only an uncancelled failed start reaches this point. It is both logged and shown to
            // the user.
            Logger.LogError<StartInterrogationWorkflow>(StudioLoggerConsts.AUTOPILOT, $"Failed to start interrogation for '{QualifiedAdapterName}', stopping workflow.");
            AutopilotController.AddResponse($"Looks like '{QualifiedAdapterName}' is not responding as expected. Please review your application adapter settings and try again.");
        }

        /// <summary>
        /// Returns true without opening anything when this adapter's designer is active and the
        /// adapter was running. Otherwise it opens the designer and starts or joins interrogation.
        /// </summary>
        private bool OpenAndInterrogate(ComponentIdentity adapterId)
        {
            var isAlreadyOpen = false;

            // An open designer alone is not enough. It must also be the active designer, compared
            // by component identity.
            if (mDesignerIndexService.IsDesignerOpen(adapterId.ToString()))
            {
                var openDesigner = mDesignerIndexService.GetActiveDesigner();
                isAlreadyOpen = openDesigner != null && (new ComponentIdentity(openDesigner.Id) == adapterId);
            }

            if (isAlreadyOpen &&
                AdapterAlreadyRunning)
            {
                return true;
            }

            var interrogationStarted = false;

            // Display indicator when starting or joining interrogation
            AutopilotController.ShowIndicator("Processing");
            try
            {
                // The designer is opened on the UI thread before interrogation is requested.
                mUIThreadInvoker.Invoke(() => mDesignerIndexService.OpenDesigner(adapterId.ToString(), true));

                // False is passed as the second argument here, whereas InterrogateControlFlow
                // passes true. The out value is ignored.
                var result = mInterrogationController.EnsureInterrogating(adapterId, false, out var _);

                // Joining an existing interrogation counts as started. Only StartedAndFailed
                // yields false.
                interrogationStarted = result != InterrogationStartType.StartedAndFailed;
            }
            finally
            {
                // The indicator is cleared even if opening the designer or EnsureInterrogating
                // throws.
                AutopilotController.ClearIndicator();
            }

            return interrogationStarted;
        }
    }
}
