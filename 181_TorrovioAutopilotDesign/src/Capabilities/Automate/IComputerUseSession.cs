/*
 * Holds the mutable state of one Computer Use session: the components and tasks involved, the goal
 * and its history, the step and RASL responses so far, durable memory writes and created
 * automation files. The collection properties are get-only IList instances, so callers change
 * their contents in place and cannot replace the lists. Three of the lists have a nullable,
 * read-only Last counterpart, and the Goal properties are separate settable slots.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

public interface IComputerUseSession
{
    IEnumerable<IComponent> InvolvedComponents { get; set; }
    IComponent CurrentInvolvedComponent { get; }
    IEnumerable<ComponentTask> ComponentTasks { get; set; }
    ComponentTask CurrentComponentTask { get; }

    string CurrentTask
    {
        get;
    }

    string CurrentTaskSummary
    {
        get;
    }

    string GoalSummary { get; set; }
    bool IsMultiStepGoal { get; }

    IList<string> GoalHistory
    {
        get;
    }

    // This is step(s) that are being considered. It is optionally generated to describe the outcome.
    CreateStepsResponse? PendingCreateStepsResponse { get; set; }
    IList<CreateStepsResponse> StepResponses
    {
        get;
    }
    CreateStepsResponse? LastStepResponse
    {
        get;
    }

    IList<ComputerUseResponse> RaslResponses
    {
        get;
    }
    IList<DurableMemoryWrite> DurableMemory
    {
        get;
    }
    ComputerUseResponse? LastRaslResponse
    {
        get;
    }

    ComputerUseResponse? GoalRaslResponse
    {
        get; set;
    }

    IList<FileInformation> CreatedAutomationFiles
    {
        get;
    }
    FileInformation? LastCreatedAutomationFile
    {
        get;
    }

    FileInformation? GoalAutomationFile
    {
        get; set;
    }

    List<BaseApplicationStep> HighlightedSteps
    {
        get;
    }
}
