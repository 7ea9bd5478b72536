using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

/// <summary>
/// Automates a goal's component tasks one after the other: for each, the candidate automation whose steps the user
/// accepts (steps, RASL, the automation and its test data), its test run and, when the test fails, its regeneration as
/// the user asks; then the automation that orchestrates the goal's automations.
/// </summary>
[Service(typeof(IComputerUseFlow), ServiceType.Torrovio, SupportedContainers.Shell)]
public class ComputerUseFlow : BaseWorkflow, IComputerUseFlow
{
    private readonly IComputerUseSession mSession;
    private readonly IFlowVerificationService mFlowVerificationService;
    private readonly ITestFailureRecoveryService mTestFailureRecoveryService;
    private readonly IGoalAutomationCreator mGoalAutomationCreator;
    private readonly IComponentTaskCoordinator mComponentTaskCoordinator;
    private readonly IDurableMemoryService mDurableMemoryService;
    private readonly IValidatedRaslGenerator mValidatedRaslGenerator;

    public ComputerUseFlow(IDIProvider diProvider, IComputerUseSession session, IFlowVerificationService flowVerificationService,
        ITestFailureRecoveryService testFailureRecoveryService, IGoalAutomationCreator goalAutomationCreator,
        IComponentTaskCoordinator componentTaskCoordinator, IDurableMemoryService durableMemoryService, IValidatedRaslGenerator validatedRaslGenerator)
        : base(diProvider)
    {
        mSession = session;
        mFlowVerificationService = flowVerificationService;
        mTestFailureRecoveryService = testFailureRecoveryService;
        mGoalAutomationCreator = goalAutomationCreator;
        mComponentTaskCoordinator = componentTaskCoordinator;
        mDurableMemoryService = durableMemoryService;
        mValidatedRaslGenerator = validatedRaslGenerator;
    }

    /// <summary>The tasks, the goal's summary, the design components of the tasks and the durable memory writes.</summary>
    public override void Execute(params object[] inputs)
    {
        mSession.ComponentTasks = (List<ComponentTask>)inputs[0];
        mSession.GoalSummary = (string)inputs[1];
        mSession.InvolvedComponents = (IEnumerable<IComponent>)inputs[2];
        mSession.GoalHistory.Add(mSession.GoalSummary);
        mDurableMemoryService.HarvestWrites(mSession.DurableMemory, (List<DurableMemoryWrite>)inputs[3]);
        AutomateTasks();
    }

    /// <summary>The goal and the application (none: the open ones); the tasks are determined here.</summary>
    public void LegacyExecute(params object[] inputs)
    {
        var goal = (string)inputs[0];
        mSession.GoalHistory.Add(goal);
        var result = mComponentTaskCoordinator.GetComponentTasks(goal, (ComponentIdentity)inputs[1], mSession, CancellationToken.None);
        if (IsCanceled || !result.Tasks.Any())
            return;

        mSession.ComponentTasks = result.Tasks.ToList();
        AutopilotController.AddResponse(result.UserMessage);
        AutomateTasks();
    }

    public override void Cancel()
    {
        mValidatedRaslGenerator.Cancel();
        base.Cancel();
    }

    private void AutomateTasks()
    {
        while (mSession.CurrentComponentTask is { } task)
        {
            if (!AutomateTask(new DetectStepsRequest { RequestType = DetectStepsRequestType.InitialRequest, RequestPrompt = task.Task }))
                return;

            task.TaskCompleted = true;
            if (mSession.CurrentComponentTask != null && !mFlowVerificationService.VerifyContinue(mSession))
                return;
        }

        mGoalAutomationCreator.TryCreateGoalAutomation(mSession, CancellationToken.None);
    }

    // the task's automation, made again as long as its test fails and the user asks for it so
    private bool AutomateTask(DetectStepsRequest request)
    {
        while (mFlowVerificationService.VerifyCandidateAutomation(mSession, request, this, out var automationId) && !IsCanceled)
        {
            string automationName = mSession.LastRaslResponse.AutomationName;
            if (mFlowVerificationService.VerifyRunTest(automationName, out var testingResponse))
                return true;

            string stepsText = string.Join(Environment.NewLine, mSession.LastStepResponse.Steps.Select(s => s.StepDescription));
            if (IsCanceled || !mTestFailureRecoveryService.TryRecover(mSession, this, automationId, automationName, testingResponse, true, stepsText, out request))
                return false;
            if (request == null)
                return true;
        }

        return false;
    }
}
