/*
 * Builds one orchestrating goal automation over the automations that a multi-step computer-use
 * session has already created. TryCreateGoalAutomation starts RASL generation on a background task
 * and asks for a goal name while that runs. It then waits for the generation, matches test-data
 * parameters, creates the automation and updates its test data. Generation writes its result into
 * session.GoalRaslResponse, which the later steps read, so a null there means generation failed or
 * was cancelled. Automations whose names appear as calls inside another automation's RASL are left
 * out of the orchestration, since another automation already calls them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

[Service(typeof(IGoalAutomationCreator))]
public class GoalAutomationCreator : IGoalAutomationCreator
{
    private readonly IRaslGenerator mRaslGenerator;
    private readonly IAutomationNamingService mAutomationNamingService;
    private readonly IAutomationCreator mAutomationCreator;
    private readonly ITestDataManager mTestDataManager;
    private readonly IAutopilotController mAutopilotController;
    private readonly ITaskRunner mTaskRunner;
    private readonly ILogger mLogger;
    private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;

    public GoalAutomationCreator(
        IRaslGenerator raslGenerator,
        IAutomationNamingService automationNamingService,
        IAutomationCreator automationCreator,
        ITestDataManager testDataManager,
        IAutopilotController autopilotController,
        ITaskRunner taskRunner,
        ILogger logger,
        IStudioScopedAutomationHelper studioScopedAutomationHelper)
    {
        mRaslGenerator = raslGenerator;
        mAutomationNamingService = automationNamingService;
        mAutomationCreator = automationCreator;
        mTestDataManager = testDataManager;
        mAutopilotController = autopilotController;
        mTaskRunner = taskRunner;
        mLogger = logger;
        mStudioScopedAutomationHelper = studioScopedAutomationHelper;
    }

    /// <summary>
    /// Returns false without side effects for ineligible sessions, an empty goal name or
    /// cancellation; a failure while waiting for generation or parameter matching is logged,
    /// reported to the user and rethrown from CompleteGoalRaslGeneration.
    /// </summary>
    public bool TryCreateGoalAutomation(IComputerUseSession session, CancellationToken cancellationToken)
    {
        if (session == null)
            throw new ArgumentNullException(nameof(session));

        // A goal automation only makes sense when at least two RASL responses exist to
        // orchestrate.
        if (!IsEligibleForGoalAutomation(session))
            return false;

        // Generation starts before the naming call so both run at the same time; the task is
        // always awaited later in CompleteGoalRaslGeneration, except when naming returns early.
        var goalRaslGenTask = StartGoalRaslGeneration(session, cancellationToken);

        var goalAutomationName = mAutomationNamingService.GetGoalAutomationName(session, cancellationToken);
        if (string.IsNullOrEmpty(goalAutomationName))
            return false;
        if (cancellationToken.IsCancellationRequested)
            return false;

        // Blocks until generation finishes; matchingParams stays null when generation produced
        // nothing or the token was cancelled.
        CompleteGoalRaslGeneration(session, goalRaslGenTask, goalAutomationName, cancellationToken, out var matchingParams);

        // GenerateGoalRasl swallows its own exceptions and leaves GoalRaslResponse null, so this
        // check is how a failed generation is detected.
        if (session.GoalRaslResponse == null)
            return false;

        if (cancellationToken.IsCancellationRequested)
            return false;

        CreateGoalAutomationAndUpdateTestData(session, matchingParams);

        return true;
    }

    private bool IsEligibleForGoalAutomation(IComputerUseSession session)
    {
        return session.IsMultiStepGoal && session.RaslResponses.Count > 1;
    }

    private ITask StartGoalRaslGeneration(IComputerUseSession session, CancellationToken cancellationToken)
    {
        return mTaskRunner.Run(() =>
        {
            GenerateGoalRasl(session, cancellationToken, out var containerId);
        });
    }

    /// <summary>
    /// Runs on the background task and reports its outcome only through session.GoalRaslResponse;
    /// exceptions are logged, not propagated, so the waiting caller does not fault.
    /// </summary>
    private void GenerateGoalRasl(IComputerUseSession session, CancellationToken cancellationToken, out global::RaltaRix.Design.ComponentIdentity containerId)
    {
        containerId = null;
        mLogger.LogDebug<GoalAutomationCreator>(StudioLoggerConsts.AUTOPILOT, "Generating RASL goal automation.");
        try
        {
            var automationIds = GetTopLevelAutomationIds(session);
            var response = mRaslGenerator.GenerateOrchestrationRasl(automationIds, cancellationToken, out containerId);

            // A cancelled generation is discarded rather than stored, keeping GoalRaslResponse
            // null for the caller's checks.
            if (cancellationToken.IsCancellationRequested)
                return;

            session.GoalRaslResponse = response;
        }
        catch (Exception exception)
        {
            mLogger.LogError<GoalAutomationCreator>(StudioLoggerConsts.AUTOPILOT, exception, "Error generating goal RASL.");
        }
    }

    /// <summary>
    /// Returns identities of the automations the goal should call directly, skipping those another
    /// session automation already calls.
    /// </summary>
    private IEnumerable<global::RaltaRix.Design.ComponentIdentity> GetTopLevelAutomationIds(IComputerUseSession session)
    {
        var raslResponses = session.RaslResponses.ToList();
        var internalNames = GetInternallyCalledAutomationNames(raslResponses);

        // With no internal calls found, identities come from CreatedAutomationFiles rather than
        // the RASL responses, so responses without an automation id have no effect on this path.
        if (internalNames.Count == 0)
        {
            // Fallback: no internal dependencies detected; pass all automations
            return session.CreatedAutomationFiles.Select(f => new global::RaltaRix.Design.ComponentIdentity(f.Id));
        }

        var result = new List<global::RaltaRix.Design.ComponentIdentity>();
        foreach (var r in raslResponses)
        {
            if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(r.AutomationId))
                continue;

            var qualifiedName = r.AutomationName;
            // Names are compared in scope-qualified form for scoped automations, matching how
            // GetInternallyCalledAutomationNames records them.
            if (mStudioScopedAutomationHelper.IsScoped(r.AutomationId.ToString()))
                qualifiedName = mStudioScopedAutomationHelper.GetScopeQualifiedName(r.AutomationId.ToString());

            // The set ignores case, so "Login" and "login" count as the same name.
            if (internalNames.Contains(qualifiedName))
            {
                mLogger.LogInformation<GoalAutomationCreator>(StudioLoggerConsts.AUTOPILOT,
                    $"Excluding '{r.AutomationName}' from goal orchestration — called internally by another automation.");
            }
            else
            {
                result.Add(r.AutomationId);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the set of automation names (possibly library-qualified, e.g. "libraryName.automationName")
    /// that are called internally by at least one other automation in the session.
    /// </summary>
    private HashSet<string> GetInternallyCalledAutomationNames(List<ComputerUseResponse> raslResponses)
    {
        var internalNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        mLogger.LogInformation<GoalAutomationCreator>(StudioLoggerConsts.AUTOPILOT,
            $"Internal dependency scan: {raslResponses.Count} RASL responses.");

        // Compares every pair of distinct responses, so the cost grows with the square of the
        // response count.
        for (var callerIdx = 0; callerIdx < raslResponses.Count; callerIdx++)
        {
            var callerResp = raslResponses[callerIdx];
            var callerRasl = callerResp.Rasl;
            // A response with no RASL text cannot call anything, but it can still be marked as
            // called by others.
            if (string.IsNullOrWhiteSpace(callerRasl))
                continue;

            var callerName = callerResp.AutomationName ?? "(null)";

            for (var calleeIdx = 0; calleeIdx < raslResponses.Count; calleeIdx++)
            {
                // An automation that mentions its own name is never treated as calling itself.
                if (callerIdx == calleeIdx)
                    continue;

                var calleeName = raslResponses[calleeIdx].AutomationName;
                // Callees with no name or no automation id are skipped, as they cannot be matched
                // or excluded later.
                if (string.IsNullOrWhiteSpace(calleeName))
                    continue;
                if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(raslResponses[calleeIdx].AutomationId))
                    continue;

                // Use the fully-qualified library name if the automation is scoped
                if (mStudioScopedAutomationHelper.IsScoped(raslResponses[calleeIdx].AutomationId.ToString()))
                    calleeName = mStudioScopedAutomationHelper.GetScopeQualifiedName(raslResponses[calleeIdx].AutomationId.ToString());

                // A call is recognised by the name followed by "(" or "."; for example, caller
                // RASL containing "Login(" marks an automation named Login as internal, using an
                // ordinal, case-sensitive search.
                if (callerRasl.Contains(calleeName + "(", StringComparison.Ordinal) ||
                    callerRasl.Contains(calleeName + ".", StringComparison.Ordinal))
                {
                    mLogger.LogInformation<GoalAutomationCreator>(StudioLoggerConsts.AUTOPILOT,
                        $"Internal dependency: '{callerName}' calls '{calleeName}' — excluding '{calleeName}' from goal.");
                    internalNames.Add(calleeName);
                }
            }
        }

        return internalNames;
    }

    private void CompleteGoalRaslGeneration(IComputerUseSession session, ITask genGoalTask, string goalAutomationName, CancellationToken cancellationToken, out ParameterMatchesResponse matchingParams)
    {
        // The indicator is shown only when generation is still running, so a task that already
        // finished causes no flicker; the finally block clears it only in that case.
        var indicatorApplied = !genGoalTask.IsCompleted;
        if (indicatorApplied) mAutopilotController.ShowIndicator("Creating automation");
        matchingParams = null;
        try
        {
            // Waits for the background generation; GoalRaslResponse is only reliable after this
            // returns.
            genGoalTask.Wait();

            if (cancellationToken.IsCancellationRequested)
                return;

            if (session.GoalRaslResponse == null)
                return;

            var rasl = session.GoalRaslResponse.Rasl;
            // The RASL and the created ids are captured before starting the matching task so it
            // works on fixed values.
            var createdAutomationIds = session.CreatedAutomationFiles.Select(f => new global::RaltaRix.Design.ComponentIdentity(f.Id)).ToList();
            ParameterMatchesResponse resolvedParams = null;

            // Parameter matching runs in the background while the goal name is assigned;
            // resolvedParams is read only after the Wait below.
            var paramMatchTask = mTaskRunner.Run(() =>
            {
                return resolvedParams = mTestDataManager.GetMatchingParamNames(rasl, createdAutomationIds);
            });

            session.GoalRaslResponse.AutomationName = goalAutomationName;

            paramMatchTask.Wait();
            matchingParams = resolvedParams;
        }
        catch (Exception exception)
        {
            mLogger.LogError<GoalAutomationCreator>(StudioLoggerConsts.AUTOPILOT, exception, "Error generating RASL.");
            mAutopilotController.AddResponse("I can't help with this right now. Check the log for more details.");
            // Rethrowing lets the exception reach TryCreateGoalAutomation's caller after the user
            // has been told and the indicator has been cleared.
            throw;
        }
        finally
        {
            if (indicatorApplied)
                mAutopilotController.ClearIndicator();
        }
    }

    private void CreateGoalAutomationAndUpdateTestData(IComputerUseSession session, ParameterMatchesResponse matchingParams)
    {
        // LastCreatedAutomationFile is read right after CreateGoalAutomation, which the code
        // relies on to record the goal automation's file.
        var goalAutomationId = mAutomationCreator.CreateGoalAutomation(session);
        session.GoalAutomationFile = session.LastCreatedAutomationFile;

        // matchingParams may be null here when no parameters were resolved.
        mTestDataManager.UpdateAutomationTestData(goalAutomationId, matchingParams, session);
    }
}
