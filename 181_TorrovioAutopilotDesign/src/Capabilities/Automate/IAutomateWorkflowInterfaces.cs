/*
 * Declares the contracts behind the Computer Use automate flow. Tasks are determined per
 * component, steps are generated and verified with the user, classifier files are picked, RASL is
 * generated and validated, and an automation component is created, updated, tested and recovered.
 * Almost every contract takes an IComputerUseSession, which carries the tasks, step responses and
 * RASL responses that pass between these stages. The workflow interfaces combine IWorkflow with
 * ICancelableAction and expose their outcome only through read-only properties, so callers read
 * results from the object rather than from a return value.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using RaltaRix.Design;

using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Design.Models;
using Torrovio.Core.Shared;
using Torrovio.Studio.Exports;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

/// <summary>
/// Coordinates a single component's turn in the intelligent component task determination process.
/// </summary>
public interface IComponentTaskCoordinator
{
    /// <summary>
    /// Determines tasks for a specific component, with automation specific logic.
    /// </summary>
    /// <remarks>
    /// This class coordinates a «sliding context window» which effectively
    /// produces a list of tasks, where each task has enough context to be
    /// automated with a high degree of confidence.
    /// 
    /// The way it does this is by determining the current focus component based
    /// on previously computed tasks, then by generating new tasks for that
    /// component and then evaluating those tasks for other components that need
    /// to be involved and then in-lining those tasks in place so that the next
    /// task is understood with the context of what was just accomplished.
    /// </remarks>
    /// <param name="goalPrompt">User's goal.</param>
    /// <param name="componentId">Component to automate.</param>
    /// <param name="session">Current tasks computed (zero or more).</param>
    /// <param name="cancellationToken">To allow multithreaded cancellation.</param>
    ComponentTaskResult GetComponentTasks(
            string goalPrompt,
            ComponentIdentity? componentId,
            IComputerUseSession session,
            CancellationToken cancellationToken);
}

/// <summary>
/// Determines a single component's set of high level tasks.
/// </summary>
public interface IComponentTaskGenerator
{
    /// <summary>
    /// Determines tasks for a specific component, with automation specific logic.
    /// </summary>
    /// <param name="goalPrompt">User's goal.</param>
    /// <param name="componentId">Component to automate.</param>
    /// <param name="session">Current session with the tasks computed so far (zero or more).</param>
    /// <param name="cancellationToken">For multithreading.</param>
    ComponentTasksResponse GetComponentTasks(
            string goalPrompt,
            ComponentIdentity? componentId,
            IComputerUseSession session,
            CancellationToken cancellationToken);
}

/// <summary>
/// Coordinates a process that determines the steps for a Computer Use automation.
/// </summary>
public interface IAutomationStepGenerator
{
    /// <summary>
    /// Determines the step(s) to execute when automating.
    /// </summary>
    /// <param name="session">Current chat session.</param>
    /// <param name="detectStepsRequest">What to automate and the type of step request to use.</param>
    /// <param name="testExecutionStopTime">When required, the time to stop when looking for UI elements.</param>
    /// <param name="cancellationToken">So the caller can stop.</param>
    /// <returns>Information determined recursively when executing the automation; null when failed.</returns>
    CreateStepsResponse GetAutomationSteps(
        IComputerUseSession session,
        DetectStepsRequest detectStepsRequest,
        System.DateTime? testExecutionStopTime,
        CancellationToken cancellationToken);
}

/// <summary>
/// Classifies automation artifacts for inclusion with the Computer Use Agent.
/// </summary>
public interface IAutomationClassificationService
{
    /// <summary>
    /// Generates the list of files to include with the Computer Use Agent.
    /// </summary>
    /// <param name="session">Current chat session.</param>
    /// <param name="durableMemoryJson">Serialized durable memory content associated with the automation.</param>
    /// <param name="testExecutionStopTime">When required, the time to stop when looking for UI elements.</param>
    /// <param name="cancellationToken">So the caller can stop.</param>
    /// <returns>Names of the files to include.</returns>
    IEnumerable<string> GetClassifierFiles(
        IComputerUseSession session,
        string durableMemoryJson,
        System.DateTime? testExecutionStopTime,
        CancellationToken cancellationToken);
}

/// <summary>
/// Creates the actual automation for a Computer Use automation.
/// </summary>
public interface IAutomationCreator
{
    /// <summary>
    /// Converts steps to automation elements and saves in Designer.
    /// </summary>
    /// <returns>Identity of the created automation; null when failed.</returns>
    /// <param name="session">Session with the confirmed steps.</param>
    ComponentIdentity? CreateAutomation(IComputerUseSession session);

    /// <summary>
    /// Converts goal test steps into an automation component, reusing the GoalRaslResponse
    /// produced during verification instead of regenerating. On failure, falls back to the
    /// automation creator (which regenerates and re-verifies).
    /// </summary>
    /// <param name="session">Session context for the automation.</param>
    /// <returns>ComponentIdentity of created automation, or null on failure.</returns>
    ComponentIdentity? CreateGoalAutomation(IComputerUseSession session);

    /// <summary>
    /// Regenerates RASL from confirmed steps and updates an existing automation,
    /// skipping naming, classifier file determination, and parameter matching.
    /// Useful for re-generating RASL after recorded actions are modified to add
    /// or remove steps when the automation already exists in the project.
    /// </summary>
    /// <param name="session">Session context containing the confirmed steps.</param>
    /// <param name="automationId">The existing automation to update.</param>
    /// <returns>The same ComponentIdentity on success, null on failure.</returns>
    ComponentIdentity? UpdateAutomation(IComputerUseSession session, ComponentIdentity automationId);
}

/// <summary>
/// Creates the goal automation for a Computer Use session.
/// </summary>
public interface IGoalAutomationCreator
{
    /// <summary>
    /// Unlike the methods of IAutomationCreator, this returns no identity, only a success flag, and
    /// it also takes a CancellationToken, which those methods do not.
    /// </summary>
    bool TryCreateGoalAutomation(IComputerUseSession session, CancellationToken cancellationToken);
}

/// <summary>
/// Coordinates the process of interacting with the user when failures or decisions arise.
/// </summary>
public interface IFlowVerificationService
{
    /// <summary>
    /// Verifies that proposed automation steps match what the user wants.
    /// </summary>
    /// <param name="session">Capability with active session state.</param>
    /// <param name="detectStepsRequest">Type of request (subsequent, first time, or update) with the text representing tasks.</param>
    /// <param name="hostAction">For cancelation support.</param>
    /// <param name="candidateAutomationId">Automation to create and run.</param>
    /// <returns>True when it matches; false otherwise.</returns>
    bool VerifyCandidateAutomation(
        IComputerUseSession session,
        DetectStepsRequest detectStepsRequest,
        ICancelableAction hostAction,
        out ComponentIdentity? candidateAutomationId);

    /// <summary>
    /// Verifies proposed steps are good; if not lets the user modify them.
    /// </summary>
    /// <param name="session">Session with steps.</param>
    /// <param name="userWantsToModifySteps">On failure, allow the user to modify text; retry when filled.</param>
    /// <param name="stepsText">When modified, take updated text.</param>
    /// <returns>True when good; false otherwise.</returns>
    bool VerifySteps(IComputerUseSession session, out bool userWantsToModifySteps, out string? stepsText);

    /// <summary>
    /// Verifies an automation should be tested, runs it, verifies user is happy.
    /// </summary>
    /// <param name="automationName">Just created component.</param>
    /// <param name="testingResponse">Test execution result.</param>
    /// <returns>True if the test succeeded; false otherwise.</returns>
    bool VerifyRunTest(string automationName, out AutopilotResponse? testingResponse);

    /// <summary>
    /// Verifies with the user that they want to continue using an existing automation.
    /// </summary>
    /// <param name="session">Current conversational context.</param>
    /// <returns>True if the session is actionable and user is happy; false otherwise.</returns>
    bool VerifyContinue(IComputerUseSession session);
}

/// <summary>
/// Regenerates step lists when the user or verification flow requests changes to an existing automation,
/// without disturbing the underlying robot design component.
/// </summary>
public interface ITestFailureRecoveryService
{
    /// <summary>
    /// Handles a post-test failure by consulting the user (routed through
    /// <see cref="IFlowVerificationService.VerifyCandidateAutomation"/> and
    /// <see cref="IFlowVerificationService.VerifySteps"/> with the step request type forced to
    /// <see cref="DetectStepsRequestType.WhatsWrong"/>). If the user confirms fixes, clears the
    /// session's step and RASL state ready for regeneration and returns a WhatsWrong step request;
    /// otherwise reports that recovery was declined. Does nothing and returns false when the test
    /// response does not indicate a failure that warrants regeneration.
    /// </summary>
    bool TryRecover(
        IComputerUseSession session,
        ICancelableAction hostAction,
        ComponentIdentity automationId,
        string automationName,
        AutopilotResponse testingResponse,
        bool removeRaslResponseOnRegeneration,
        string? lastVerifiedStepsText,
        out DetectStepsRequest? regenerateStepsRequest);
}

/// <summary>
/// Handles parameter matching and test data for Computer Use automations.
/// </summary>
public interface ITestDataManager
{
    /// <summary>
    /// Updates the test data for an automation.
    /// </summary>
    void UpdateAutomationTestData(ComponentIdentity automationId, ParameterMatchesResponse matchingParams, IComputerUseSession session);

    /// <summary>
    /// Gets the matching parameter names from RASL to session components.
    /// </summary>
    ParameterMatchesResponse GetMatchingParamNames(string rasl, IEnumerable<ComponentIdentity> sessionAutomationIds);
}

/// <summary>
/// Generates RASL from assembled automation steps.
/// </summary>
public interface IRaslCoordinator
{
    /// <summary>
    /// Generates RASL for the supplied steps using the supplied classifier files and durable memory.
    /// The result is stored in <see cref="IComputerUseSession.RaslResponses"/> and returned.
    /// </summary>
    /// <param name="steps">Ordered flattened steps to encode as RASL.</param>
    /// <param name="reasoning">Model reasoning used to supply context for RASL generation.</param>
    /// <param name="classifierFiles">Names of the classifier files to include in the request.</param>
    /// <param name="durableMemory">Serialized durable memory content to include with the request.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    ComputerUseResponse GenerateRasl(
        IEnumerable<BaseAutomationStep> steps,
        string reasoning,
        IEnumerable<string> classifierFiles,
        string durableMemory,
        CancellationToken cancellationToken,
        IEnumerable<string> includes,
        ComponentTask? componentTask = null);

    /// <summary>
    /// Generates RASL from a compound detection result by combining all steps from all
    /// return statements and generating a single RASL automation.
    /// </summary>
    ComputerUseResponse GenerateRasl(
        IEnumerable<BaseAutomationStep> steps,
        string reasoning,
        IEnumerable<string> classifierFiles,
        CancellationToken cancellationToken);
}

/// <summary>
/// Outcome of a validated RASL generation.
/// </summary>
public enum RaslGenerationOutcome
{
    /// <summary>
    /// As the first member, Proceed has the value 0 and is also default(RaslGenerationOutcome), so
    /// an unassigned field or a zeroed result reads as Proceed, not Failed.
    /// </summary>
    Proceed,
    /// <summary>
    /// The later members take the implicit values 1 to 3, so inserting a member above one of them
    /// shifts the number of every member that follows, wherever the outcome is stored or compared
    /// as an integer.
    /// </summary>
    Failed,
    /// <summary>
    /// Canceled and Declined are kept apart from Failed, so a caller can tell a stop or a refusal
    /// from an error.
    /// </summary>
    Canceled,
    Declined,
}

/// <summary>
/// Generates RASL and validates it before it is used.
/// </summary>
public interface IValidatedRaslGenerator
{
    /// <summary>
    /// Takes the first classifier file list directly, plus a reclassify delegate that can be
    /// invoked to produce a fresh list, so the generator can get new files without knowing how they
    /// are chosen. matchingParams is an out parameter, so C# requires every implementation to
    /// assign it on every return path, whatever the outcome.
    /// </summary>
    RaslGenerationOutcome GenerateValidatedRasl(
        IComputerUseSession session,
        ICancelableAction hostAction,
        IEnumerable<string> classifierFiles,
        Func<IEnumerable<string>> reclassify,
        out ParameterMatchesResponse matchingParams);

    /// <summary>
    /// GenerateValidatedRasl takes no CancellationToken, so this method and the hostAction argument
    /// are the only cancellation inputs this contract exposes.
    /// </summary>
    void Cancel();
}

/// <summary>
/// Formats component tasks as a message for the user.
/// </summary>
public interface ITaskMessageFormatter
{
    /// <summary>
    /// Produces one string from the whole task list together with the goal summary. Here
    /// ComponentTask is the ResponseModels type chosen by the using alias at the top of the file,
    /// not any other type with that name.
    /// </summary>
    string FormatTasksMessage(IEnumerable<ComponentTask> tasks, string goalSummary);
}

/// <summary>
/// Lets the user choose the application to automate.
/// </summary>
public interface IChooseApplicationWorkflow : IWorkflow, ICancelableAction
{
    /// <summary>
    /// Gives the result only through getters: the chosen application's identity, plus the
    /// OpenApplicationsChosen and AnyAppChosen flags, which a caller reads together with the
    /// identity.
    /// </summary>
    ComponentIdentity ChosenApplicationId { get; }
    bool OpenApplicationsChosen { get; }
    bool AnyAppChosen { get; }
}

/// <summary>
/// Runs a Computer Use flow.
/// </summary>
public interface IComputerUseFlow : IWorkflow, ICancelableAction
{
    /// <summary>
    /// With params, callers can pass any number of untyped inputs, or none, which arrives as an
    /// empty array. The signature fixes no count, order or type, so the values passed must match
    /// what the implementation casts them to.
    /// </summary>
    void LegacyExecute(params object[] inputs);
}

/// <summary>
/// Determines the tasks needed to automate a goal.
/// </summary>
public interface IDetermineAutomateTasksFlow : IWorkflow, ICancelableAction
{
    /// <summary>
    /// Read-only result of the same ComponentTaskResult type that
    /// IComponentTaskCoordinator.GetComponentTasks returns.
    /// </summary>
    ComponentTaskResult Result { get; }
}

/// <summary>
/// Fixes up the determined component tasks.
/// </summary>
public interface IFixupComponentTasksFlow : IWorkflow, ICancelableAction
{
    /// <summary>
    /// This flag is the only output of the fix-up flow; the interface does not expose the fixed
    /// tasks themselves.
    /// </summary>
    bool Success { get; }
}

/// <summary>
/// All inputs are settable. AdapterId and UseOpenApplications correspond to the read-only AdapterId
/// and UseOpenAdapters outputs of IParseLegacyAutomateArgumentWorkflow.
/// </summary>
public interface ILegacyAutomateCapability : ICapability, ICancelableAction
{
    /// <summary>
    /// A single string that may name either a workflow or an application.
    /// </summary>
    string WorkflowOrApplication { get; set; }
    ComponentIdentity AdapterId { get; set; }
    bool UseOpenApplications { get; set; }
}

/// <summary>
/// Exposes every parsed value as a getter, with Success beside them as the overall result flag.
/// </summary>
public interface IParseLegacyAutomateArgumentWorkflow : IWorkflow, ICancelableAction
{
    ComponentIdentity AdapterId { get; }
    string Goal { get; }
    bool UseOpenAdapters { get; }
    bool StartAdapters { get; }
    bool Success { get; }
}
