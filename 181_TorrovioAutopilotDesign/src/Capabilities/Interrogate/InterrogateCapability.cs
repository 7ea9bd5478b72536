/*
 * Finds the adapter to interrogate, starts an interrogation session on it, then asks the user for
 * a control and passes both to the control interrogation workflow. Execute runs these steps in
 * order. DetermineAdapterId picks the adapter from the first source that yields one: a preset
 * AdapterId, the parsed ItemToInterrogate text, the active designer when it is an adapter, or a
 * user choice among the application's adapters. Any prompt or workflow can be canceled, and each
 * step checks IsCanceled before going on, so a canceled conversation ends without more prompts.
 */
using System.Linq;
using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Interrogate
{
    /// <summary>
    /// Registered as the design-time IInterrogateCapability service and limited to the Studio
    /// container.
    /// </summary>
    [Service(typeof(IInterrogateCapability), ServiceType.DesignService, ContainerFilter = SupportedContainers.Studio)]
    public class InterrogateCapability : BaseCapability, IInterrogateCapability
    {
        private readonly IComponentInfoService mCompInfoService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly Torrovio.RaltaRix.Design.IStudioScopedAutomationHelper mStudioScopedAutomationHelper;

        public InterrogateCapability(
            IDIProvider diProvider,
            IComponentInfoService compInfoService, 
            IDesignerIndexService designerIndexService, 
            IWorkspaceIndexService workspaceIndexService,
            Torrovio.RaltaRix.Design.IStudioScopedAutomationHelper studioScopedAutomationHelper)
            : base(diProvider)
        {
            mCompInfoService = compInfoService;
            mDesignerIndexService = designerIndexService;
            mWorkspaceIndexService = workspaceIndexService;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
        }

        /// <summary>
        /// Free text the user may give with the request; in this class it only helps pick the
        /// adapter.
        /// </summary>
        [CapabilityInput]
        public string ItemToInterrogate { get; set; }

        /// <summary>
        /// A non-empty preset identity takes priority over every other way of choosing the adapter.
        /// </summary>
        public ComponentIdentity AdapterId { get; set; }

        public override void Execute()
        {
            // A null or empty result means nothing was chosen or the conversation was stopped, so
            // no session is started.
            ComponentIdentity adapterId = this.DetermineAdapterId();
            if (ComponentIdentity.IsNullOrEmpty(adapterId))
            {
                return;
            }

            var startWorkflow = this.ExecuteWorkflow<IStartInterrogationWorkflow>(adapterId);
            // The capability stops on cancel and also when the session could not be started,
            // because the control prompt needs a live adapter.
            if (this.IsCanceled || !startWorkflow.InterrogationStarted)
            {
                return;
            }

            // An adapter that was already running gets no ready message, so the user goes straight
            // to the control prompt.
            if (!startWorkflow.AdapterAlreadyRunning)
            {
                this.AutopilotController.AddResponse("OK, ready to interrogate '" + startWorkflow.QualifiedAdapterName + "'.");
            }
            
            // The control is always asked for here, even when ItemToInterrogate was given.
            string whatToInterrogate = this.AutopilotController.GetUserInput("What control do you want to interrogate?");
            if (IsCanceled)
            {
                return;
            }

            // The single adapter is passed as a one-element array, the form the control workflow
            // takes.
            this.ExecuteWorkflow<IInterrogateControlFlow>(whatToInterrogate, new[] { adapterId });
        }

        private ComponentIdentity DetermineAdapterId()
        {
            if (!ComponentIdentity.IsNullOrEmpty(AdapterId))
            {
                return AdapterId;
            }

            // Use active designer if it is an adapter
            var activeDesigner = mDesignerIndexService.GetActiveDesigner();
            // Computed before the branches so the adapter check below can skip a missing active
            // designer.
            var activeDesignerId = activeDesigner is null ? null : new ComponentIdentity(activeDesigner.Id);

            // User may have specified what to interrogate e.g. ItemToInterrogate="Browse Adapter.Launched URL"
            if (!string.IsNullOrWhiteSpace(ItemToInterrogate))
            {
                // We need to parse the qualified name, which could also match an automation name with dots.
                var parseArgsWorkflow = this.ExecuteWorkflow<IParseInterrogateArgumentWorkflow>(ItemToInterrogate);
                // UserStopped ends the whole capability, while a parse that finds no adapter falls
                // through to the adapter list.
                if (this.IsCanceled || parseArgsWorkflow.UserStopped)
                {
                    return null;
                }

                if (!ComponentIdentity.IsNullOrEmpty(parseArgsWorkflow.AdapterId))
                {
                    return parseArgsWorkflow.AdapterId;
                }
            }
            else if (activeDesignerId != null && mCompInfoService.IsDesignComponentKind(activeDesignerId, DesignComponentKind.Adapter))
            {
                // Reached only when no ItemToInterrogate was given; the user sees the
                // scope-qualified name in the confirmation.
                string scopeName = mStudioScopedAutomationHelper.GetScopeQualifiedName(activeDesignerId.ToString());
                if (AutopilotController.GetConfirmation($"Do you want to interrogate a control in '{scopeName}'?"))
                {
                    return activeDesignerId;
                }
                
                // A declined confirmation falls through to the adapter list, but a canceled one
                // stops here.
                if (this.IsCanceled)
                {
                    return null;
                }
            }

            // Do a lookup of all the adapters available in the application
            var automations = mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == DesignerType.Application && 
                    mCompInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Adapter))
                .ToArray();
            
            // Ask the user which adapter
            var chooseApp = this.ExecuteWorkflow<IChooseApplicationWorkflow>(new ChooseApplicationWorkflowArgs
            {
                Prompt = "What application do you want to interrogate?",
                AppChoices = automations,
                AllowOpenChoice = false,
                AllowAddChoice = true,
                OpenAppChoicesFirst = false,
            });
            // The chooser's result is returned as is, and Execute stops when it is null or empty.
            if (this.IsCanceled)
            {
                return null;
            }
            
            return chooseApp.ChosenApplicationId;
        }
    }
}
