/*
 * Starts a legacy automation session: it works out which application adapter to target and what
 * the automation should do, then hands both to a computer-use flow. The target comes, in order of
 * priority, from the open-applications flag, an explicit AdapterId, an interactive application
 * choice when no text was given, or parsing of the free-text input. Chosen adapters, or every
 * adapter whose designer is open, have interrogation started before the goal is asked for if still
 * missing. Cancellation or a failed workflow at any step ends Execute quietly.
 */
using System.Linq;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Interrogate;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

[Service(typeof(ILegacyAutomateCapability))]
public class LegacyAutomateCapability : BaseCapability, ILegacyAutomateCapability
{
    private readonly global::RaltaRix.Design.IDesignerShell mDesignerShell;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IComponentInfoService mComponentInfoService;
    private const string WHAT_DO_YOU_WANT_TO_AUTOMATE_PROMPT = "What application do you want to automate?";
    private const string WHAT_DO_YOU_WANT_THE_AUTOMATION_TO_DO_PROMPT = "What do you want the automation to do?";

    public LegacyAutomateCapability(IDIProvider diProvider, global::RaltaRix.Design.IDesignerShell designerShell, IWorkspaceIndexService workspaceIndexService, IComponentInfoService componentInfoService)
        : base(diProvider)
    {
        mDesignerShell = designerShell;
        mWorkspaceIndexService = workspaceIndexService;
        mComponentInfoService = componentInfoService;
    }

    /// <summary>
    /// Free text naming an application and, optionally, the goal; parsed only when neither
    /// UseOpenApplications nor AdapterId decides the target.
    /// </summary>
    [CapabilityInput]
    public string WorkflowOrApplication { get; set; }

    public ComponentIdentity AdapterId { get; set; }

    public bool UseOpenApplications { get; set; }

    public override void Execute()
    {
        string goal;
        // Local copies are used so the workflow results below can change the target without
        // modifying the public properties.
        var useOpenApplications = UseOpenApplications;
        var adapterId = default(ComponentIdentity);
        var startAdapters = true;
        // Candidate adapters are application files that the component info service reports as
        // design components of the Adapter kind; this list feeds both the chooser and the
        // open-designer loop.
        var allAdapters = mWorkspaceIndexService.GetAllFiles()
            .Where(f =>
                f.Type == DesignerType.Application &&
                mComponentInfoService.IsDesignComponent(new ComponentIdentity(f.Id)) &&
                mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Adapter)).ToArray();

        // Open applications mean no single adapter, so adapterId stays null and the open-designer
        // loop is used below.
        if (useOpenApplications)
        {
            adapterId = null;
            goal = WorkflowOrApplication;
        }
        else if (!ComponentIdentity.IsNullOrEmpty(AdapterId))
        {
            adapterId = AdapterId;
            goal = WorkflowOrApplication;
        }
        else if (string.IsNullOrWhiteSpace(WorkflowOrApplication))
        {
            var chooseApplicationTask = ExecuteWorkflow<IChooseApplicationWorkflow>(new ChooseApplicationWorkflowArgs
            {
                Prompt = WHAT_DO_YOU_WANT_TO_AUTOMATE_PROMPT,
                AppChoices = allAdapters,
                AllowOpenChoice = true,
                AllowAddChoice = true,
                OpenAppChoicesFirst = true
            });

            if (IsCanceled || !chooseApplicationTask.AnyAppChosen)
                return;

            useOpenApplications = chooseApplicationTask.OpenApplicationsChosen;
            adapterId = chooseApplicationTask.ChosenApplicationId;
            goal = null;
        }
        else
        {
            var argsTask = ExecuteWorkflow<IParseLegacyAutomateArgumentWorkflow>(WorkflowOrApplication, allAdapters);
            if (IsCanceled || !argsTask.Success)
                return;

            adapterId = argsTask.AdapterId;
            goal = argsTask.Goal;
            useOpenApplications = argsTask.UseOpenAdapters;
            startAdapters = argsTask.StartAdapters;
        }

        if (startAdapters)
        {
            // A single chosen adapter gets interrogation started; otherwise every adapter with an
            // open designer does, and the first refusal ends Execute.
            if (!ComponentIdentity.IsNullOrEmpty(adapterId))
            {
                var startInterrogationTask = ExecuteWorkflow<IStartInterrogationWorkflow>(adapterId);
                if (IsCanceled || !startInterrogationTask.InterrogationStarted)
                    return;
            }
            else
            {
                foreach (var openAdapter in allAdapters.Where(a => mDesignerShell.IsDesignerOpen(new ComponentIdentity(a.Id))))
                {
                    var startInterrogationTask = ExecuteWorkflow<IStartInterrogationWorkflow>(new ComponentIdentity(openAdapter.Id));
                    if (IsCanceled || !startInterrogationTask.InterrogationStarted)
                        return;
                }
            }
        }

        // A goal still missing after the steps above is asked for, so the flow always receives
        // user input or a parsed goal.
        if (string.IsNullOrWhiteSpace(goal))
        {
            goal = AutopilotController.GetUserInput(WHAT_DO_YOU_WANT_THE_AUTOMATION_TO_DO_PROMPT);
        }

        // Checked after the prompt, since the user may cancel while being asked for the goal.
        if (IsCanceled)
            return;

        // The flow gets the final goal, the adapter (null for open applications) and whether
        // adapters were started.
        var computerUseFlow = WorkflowFactory.Create<IComputerUseFlow>(this);
        computerUseFlow.LegacyExecute(goal, adapterId, startAdapters);
    }
}
