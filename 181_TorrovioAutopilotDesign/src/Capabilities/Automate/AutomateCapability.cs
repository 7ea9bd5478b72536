/*
 * Runs the Automate capability. It asks the user for a goal, turns the goal into component tasks,
 * corrects tasks generated for the wrong component type, starts interrogation on each adapter
 * involved and hands everything to the computer-use flow. Each stage ends the run early when the
 * user cancels or the stage yields nothing usable.
 */
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Interrogate;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IAutomateCapability), ServiceType.Automation, SupportedContainers.VisualStudio)]
    public class AutomateCapability : BaseCapability, IAutomateCapability
    {
        readonly IComponentDictionaryService mComponentDictionary;
        readonly IComponentInfoService mComponentInfoService;

        public AutomateCapability(IDIProvider diProvider, IComponentDictionaryService componentDictionary, IComponentInfoService componentInfoService)
            : base(diProvider)
        {
            mComponentDictionary = componentDictionary;
            mComponentInfoService = componentInfoService;
        }

        public ComponentIdentity AdapterId { get; set; }

        public bool UseOpenApplications { get; set; }

        const string WHAT_DO_YOU_WANT_THE_AUTOMATION_TO_DO_PROMPT = "What do you want the automation to do?";

        public override void Execute()
        {
            string input = AutopilotController.GetUserInput(WHAT_DO_YOU_WANT_THE_AUTOMATION_TO_DO_PROMPT);
            // An empty or whitespace answer is treated the same as cancelling.
            if (IsCanceled || string.IsNullOrWhiteSpace(input))
            {
                return;
            }
            IDetermineAutomateTasksFlow determineAutomateTasksFlow = ExecuteWorkflow<IDetermineAutomateTasksFlow>(input);
            ComponentTaskResult result = determineAutomateTasksFlow.Result;
            if (result == null || IsCanceled)
            {
                return;
            }

            // Fixup errors where it generated the wrong kind of task for the component type
            IFixupComponentTasksFlow fixupComponentTasksFlow = ExecuteWorkflow<IFixupComponentTasksFlow>(result.Tasks.ToList());
            // Proceeds only when the fixup flow reports success, so a failed correction stops the
            // run before any component is looked up.
            if (!fixupComponentTasksFlow.Success || IsCanceled)
            {
                return;
            }

            // Tasks without a component id are skipped, and Distinct drops repeats, so three tasks
            // on two components give two entries.
            var designComponents = result.Tasks
                .Where(t => !ComponentIdentity.IsNullOrEmpty(t.ComponentId))
                .Select(t => mComponentDictionary.Get(t.ComponentId, true))
                .Distinct().ToArray();

            // Interrogate Adapters first
            var adapters = designComponents.OfType<IDesignComponent>()
                .Where(dc => mComponentInfoService.IsDesignComponentKind(dc, DesignComponentKind.Adapter));
            // Adapters are interrogated one at a time before any automation. The first one whose
            // interrogation does not start ends Execute, so the computer-use flow never runs.
            foreach (IDesignComponent adapter in adapters)
            {
                IStartInterrogationWorkflow startInterrogationWorkflow = ExecuteWorkflow<IStartInterrogationWorkflow>(adapter.Id);
                if (IsCanceled || !startInterrogationWorkflow.InterrogationStarted)
                {
                    return;
                }
            }

            ExecuteWorkflow<IComputerUseFlow>(result.Tasks.ToList(), result.GoalSummary, designComponents, result.DurableMemoryWrites);
        }
    }
}
