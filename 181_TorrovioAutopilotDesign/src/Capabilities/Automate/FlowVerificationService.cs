using System;
using System.Linq;
using System.Threading;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.Capabilities.RunTest;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

/// <summary>
/// The computer-use flow's questions to the user: the steps proposed for a task (and, from them, the candidate automation:
/// its RASL, name, file and test data), a test run of the automation, and going on to the next task.
/// </summary>
[Service(typeof(IFlowVerificationService), ServiceType.Transient, SupportedContainers.Shell)]
public class FlowVerificationService : IFlowVerificationService
{
    private readonly IDIProvider mDIProvider;
    private readonly IAutopilotController mAutopilotController;
    private readonly IAutomationStepGenerator mStepGenerator;
    private readonly IAutomationClassificationService mClassificationService;
    private readonly IValidatedRaslGenerator mRaslGenerator;
    private readonly IDurableMemoryService mDurableMemoryService;
    private readonly IAutomationNamingService mNamingService;
    private readonly IAutomationCreator mAutomationCreator;
    private readonly ITestDataManager mTestDataManager;

    public FlowVerificationService(IDIProvider diProvider, IAutopilotController autopilotController, IAutomationStepGenerator stepGenerator,
        IAutomationClassificationService classificationService, IValidatedRaslGenerator raslGenerator, IDurableMemoryService durableMemoryService,
        IAutomationNamingService namingService, IAutomationCreator automationCreator, ITestDataManager testDataManager)
    {
        mDIProvider = diProvider;
        mAutopilotController = autopilotController;
        mStepGenerator = stepGenerator;
        mClassificationService = classificationService;
        mRaslGenerator = raslGenerator;
        mDurableMemoryService = durableMemoryService;
        mNamingService = namingService;
        mAutomationCreator = automationCreator;
        mTestDataManager = testDataManager;
    }

    public bool VerifyCandidateAutomation(IComputerUseSession session, DetectStepsRequest detectStepsRequest, ICancelableAction hostAction, out ComponentIdentity candidateAutomationId)
    {
        candidateAutomationId = null;
        while (true)
        {
            mAutopilotController.ShowIndicator("Thinking");
            try
            {
                session.PendingCreateStepsResponse = mStepGenerator.GetAutomationSteps(session, detectStepsRequest, null, CancellationToken.None);
            }
            finally
            {
                mAutopilotController.ClearIndicator();
            }

            if (hostAction.IsCanceled || session.PendingCreateStepsResponse == null)
                return false;
            if (VerifySteps(session, out bool userWantsToModifySteps, out string stepsText))
                break;
            if (hostAction.IsCanceled || !userWantsToModifySteps)
                return false;
            detectStepsRequest = new DetectStepsRequest { RequestType = DetectStepsRequestType.ModifiedSteps, RequestPrompt = stepsText, UpdateExistingAutomationId = detectStepsRequest.UpdateExistingAutomationId };
        }

        session.StepResponses.Add(session.PendingCreateStepsResponse);
        session.CurrentComponentTask.CompletedStepSummaries.AddRange(session.PendingCreateStepsResponse.CompletedStepSummaries);
        session.PendingCreateStepsResponse = null;

        string durableMemory = mDurableMemoryService.Serialize(session.DurableMemory);
        var classifierFiles = mClassificationService.GetClassifierFiles(session, durableMemory, null, CancellationToken.None);
        if (hostAction.IsCanceled || classifierFiles == null
            || mRaslGenerator.GenerateValidatedRasl(session, hostAction, classifierFiles,
                () => mClassificationService.GetClassifierFiles(session, durableMemory, null, CancellationToken.None), out var matchingParams) != RaslGenerationOutcome.Proceed)
            return false;

        if (!ComponentIdentity.IsNullOrEmpty(detectStepsRequest.UpdateExistingAutomationId))
        {
            candidateAutomationId = mAutomationCreator.UpdateAutomation(session, detectStepsRequest.UpdateExistingAutomationId);
            return candidateAutomationId != null;
        }

        session.LastRaslResponse.AutomationName = mNamingService.GetAutomationName(session, CancellationToken.None);
        if (hostAction.IsCanceled || string.IsNullOrEmpty(session.LastRaslResponse.AutomationName))
            return false;

        candidateAutomationId = mAutomationCreator.CreateAutomation(session);
        if (candidateAutomationId == null)
            return false;

        mTestDataManager.UpdateAutomationTestData(candidateAutomationId, matchingParams, session);
        return true;
    }

    public bool VerifySteps(IComputerUseSession session, out bool userWantsToModifySteps, out string stepsText)
    {
        var steps = session.PendingCreateStepsResponse.Steps
            .Select(s => new VerifyAutomationStep { StepNumber = s.StepNumber, StepName = s.StepName, StepDescription = s.StepDescription }).ToList();
        stepsText = null;
        int choice = mAutopilotController.GetUserChoice($"Here are the steps to '{session.CurrentTaskSummary}'. Shall I create the automation?",
            steps, new[] { "Yes", "Change the steps", "No" });
        userWantsToModifySteps = choice == 1;
        if (choice != 1)
            return choice == 0;

        mAutopilotController.SetUserPrompt(string.Join(Environment.NewLine, steps.Select(s => s.StepDescription)));
        stepsText = mAutopilotController.GetUserInput("Change the steps as you want them.");
        userWantsToModifySteps = !string.IsNullOrWhiteSpace(stepsText);
        return false;
    }

    public bool VerifyRunTest(string automationName, out AutopilotResponse testingResponse)
    {
        testingResponse = null;
        if (!mAutopilotController.GetConfirmation($"Do you want to test '{automationName}'?"))
            return true;

        testingResponse = mAutopilotController.AddResponse($"Testing '{automationName}'.");
        var test = mDIProvider.GetInstance<IRunTestCapability>();
        test.AutomationName = automationName;
        test.Execute();
        return !test.IsCanceled && mAutopilotController.GetConfirmation($"Did '{automationName}' do what you wanted?");
    }

    public bool VerifyContinue(IComputerUseSession session)
    {
        return session.CurrentComponentTask != null
            && mAutopilotController.GetConfirmation($"Shall I go on with the next task, '{session.CurrentTaskSummary}'?");
    }
}
