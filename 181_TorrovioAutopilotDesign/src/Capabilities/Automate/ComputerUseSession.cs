using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

/// <summary>
/// The state of one computer-use flow: its goal and tasks (the current one is the first not completed), the steps, RASL
/// and automations made for them, and what is remembered between them.
/// </summary>
[Service(typeof(IComputerUseSession), ServiceType.Transient, SupportedContainers.Shell)]
public class ComputerUseSession : IComputerUseSession
{
    public IEnumerable<IComponent> InvolvedComponents { get; set; } = new IComponent[0];
    public IComponent CurrentInvolvedComponent => InvolvedComponents.FirstOrDefault(c => ((c as IDesignComponent)?.Id ?? c.GetUniqueId()) == CurrentComponentTask?.ComponentId);
    public IEnumerable<ComponentTask> ComponentTasks { get; set; } = new ComponentTask[0];
    public ComponentTask CurrentComponentTask => ComponentTasks.FirstOrDefault(t => !t.TaskCompleted);
    public string CurrentTask => CurrentComponentTask?.Task;
    public string CurrentTaskSummary => CurrentComponentTask?.TaskSummary;
    public string GoalSummary { get; set; }
    public bool IsMultiStepGoal => ComponentTasks.Count() > 1;
    public IList<string> GoalHistory { get; } = new List<string>();
    public CreateStepsResponse PendingCreateStepsResponse { get; set; }
    public IList<CreateStepsResponse> StepResponses { get; } = new List<CreateStepsResponse>();
    public CreateStepsResponse LastStepResponse => StepResponses.LastOrDefault();
    public IList<ComputerUseResponse> RaslResponses { get; } = new List<ComputerUseResponse>();
    public IList<DurableMemoryWrite> DurableMemory { get; } = new List<DurableMemoryWrite>();
    public ComputerUseResponse LastRaslResponse => RaslResponses.LastOrDefault();
    public ComputerUseResponse GoalRaslResponse { get; set; }
    public IList<FileInformation> CreatedAutomationFiles { get; } = new List<FileInformation>();
    public FileInformation LastCreatedAutomationFile => CreatedAutomationFiles.LastOrDefault();
    public FileInformation GoalAutomationFile { get; set; }
    public List<BaseApplicationStep> HighlightedSteps { get; } = new List<BaseApplicationStep>();
}
