/*
 * Picks file names for automations that the autopilot creates, either from the name in the last
 * response or from the session's goal summary. It first decides which directory the file will go
 * into, then makes the name usable there through the naming and workspace path services. Depending
 * on the configured confirmation verbosity, it returns that name directly or asks the user to
 * keep, drop or replace it. Replacement names are read in a loop that ends only on a valid name or
 * on cancellation, which yields null.
 */
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core.Extensions;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using System.IO;

namespace Torrovio.Autopilot.Design.Services;

/// <inheritdoc cref="IAutomationNamingService"/>
/// <summary>
/// Implements the <see cref="IAutomationNamingService"/> interface to centralize automation naming logic.
/// </summary>
[Service(typeof(IAutomationNamingService), ServiceType.Singleton)]
public class AutomationNamingService : IAutomationNamingService
{
    /// <summary>
    /// Dependencies are only stored; nothing is resolved until a naming method is called.
    /// </summary>
    public AutomationNamingService(IAutopilotController autopilotController,
        INamingService namingService,
        IAutopilotConfigurationService configService,
        IFileNameValidationService fileNameValidationService,
        IWorkspaceIndexService workspaceIndexService,
        IWorkspacePathService workspacePathService,
        IProjectInformationService projectInformationService,
        IStudioScopedAutomationHelper studioScopedAutomationHelper,
        ILogger logger)
    {
        mAutopilotController = autopilotController;
        mNamingService = namingService;
        mAutopilotConfigurationService = configService;
        mFileNameValidationService = fileNameValidationService;
        mWorkspaceIndexService = workspaceIndexService;
        mWorkspacePathService = workspacePathService;
        mProjectInformationService = projectInformationService;
        mStudioScopedAutomationHelper = studioScopedAutomationHelper;
        mLogger = logger;
    }

    /// <inheritdoc cref="IAutomationNamingService.GetAutomationName"/>
    public string? GetAutomationName(IComputerUseSession session, CancellationToken cancellationToken)
    {
        if (session is null) throw new ArgumentNullException(nameof(session));

        // Without a directory no name is produced. That happens when the session has no involved
        // component and the task is neither an ExcelConnector nor an Automation task.
        var creationDirectory = GetCreationDirectory(session);
        if (creationDirectory is null) return null;

        var initialName = session.LastRaslResponse.AutomationName;
        initialName = GetInitialUniqueName(initialName, creationDirectory);

        // Below High verbosity the generated name is accepted without asking the user.
        if (mAutopilotConfigurationService.ConfirmationVerbosity < ConfirmationVerbosity.High)
            return initialName;

        var innerMessage = $"Creating automation named '{initialName}'.";
        var choice = mAutopilotController.GetUserChoice(innerMessage,
            new[] { "Keep this name", "I want to update the name" });
        // Cancellation is only checked after the prompt returns. Choice 0 keeps the name, and any
        // other value leads to asking for a new one.
        if (cancellationToken.IsCancellationRequested)
            return null;

        if (choice == 0)
            return initialName;

        return GetUserEnteredName(creationDirectory, cancellationToken);
    }

    /// <inheritdoc cref="IAutomationNamingService.GetGoalAutomationName"/>
    public string? GetGoalAutomationName(IComputerUseSession session, CancellationToken cancellationToken)
    {
        if (session is null) throw new ArgumentNullException(nameof(session));

        // An empty or whitespace goal summary produces an empty initial name, which still goes
        // through the uniqueness step.
        var initialName = GenerateAutomationNameFromGoal(session.GoalSummary);
        var containerId = GetGoalAutomationContainerId(session);
        // With no single container found, the file goes beside the project file; otherwise it goes
        // into the folder of the container's file.
        var creationDirectory = ComponentIdentity.IsNullOrEmpty(containerId)
            ? Path.GetDirectoryName(mProjectInformationService.ProjectPath)!
            : Path.GetDirectoryName(mWorkspaceIndexService.GetFileById(containerId!.ToString()).Path)!;

        initialName = GetInitialUniqueName(initialName, creationDirectory);

        // At Low or lower verbosity nothing is asked, whereas GetAutomationName stays silent up to
        // just below High.
        if (mAutopilotConfigurationService.ConfirmationVerbosity <= ConfirmationVerbosity.Low)
        {
            if (cancellationToken.IsCancellationRequested) return null;

            return initialName;
        }

        var innerMessage = $"Would you like to create an automation named '{initialName}' to orchestrate the entire goal?";
        var choices = new[] { "Yes", "No", "I'll give you a better name" };
        var choice = mAutopilotController.GetUserChoice(innerMessage, choices);

        // Choice 1 declines the automation altogether and choice 0 keeps the name; anything else
        // asks for a new one.
        if (cancellationToken.IsCancellationRequested || choice == 1) return null;
        if (choice == 0) return initialName;

        return GetUserEnteredName(creationDirectory, cancellationToken);
    }

    /// <inheritdoc cref="IAutomationNamingService.GenerateAutomationNameFromGoal"/>
    public string GenerateAutomationNameFromGoal(string goalSummary)
    {
        // Turns a goal into one word by stripping invalid characters, splitting on spaces and
        // upper-casing the first letter of each part, leaving the rest as is. For example, if
        // stripping leaves 'open monthly report' unchanged, the result is 'OpenMonthlyReport'.
        if (string.IsNullOrWhiteSpace(goalSummary)) return string.Empty;

        var noSpecialChars = mNamingService.StripInvalidChars(goalSummary);

        var result = "";
        // Only spaces split words, so tabs or other whitespace stay inside a word.
        var words = noSpecialChars.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var word in words)
        {
            if (word.Length > 0)
                result += char.ToUpper(word[0]) + word[1..];
        }

        return result;
    }

    /// <summary>
    /// Returns the directory in which to create the automation, based on what was being worked on.
    /// </summary>
    /// <param name="session">The active session; must be non-null.</param>
    /// <returns>A valid path for a directory.</returns>
    private string? GetCreationDirectory(IComputerUseSession session)
    {
        // If the current taskType is an excel connector or automation, we still create the automation in the project root path
        var componentTask = session.CurrentComponentTask;
        if (componentTask?.ComponentType == ComponentTaskType.ExcelConnector ||
            componentTask?.ComponentType == ComponentTaskType.Automation)
        {
            // The task's component name is only logged; the directory is always the one that
            // contains the project file.
            var projectDirectoryOrConnectorName = Path.GetDirectoryName(mProjectInformationService.ProjectPath)!;
            mLogger.LogDebug<AutomationNamingService>(StudioLoggerConsts.AUTOPILOT,
                $"Creation directory: using project root '{projectDirectoryOrConnectorName}' for ExcelConnector task '{componentTask.ComponentName}'.");
            return projectDirectoryOrConnectorName;
        }

        var component = session.CurrentInvolvedComponent;
        if (component is null)
            return null;

        // Design components supply their Id property directly; other components go through GetId.
        var componentId = component is IDesignComponent designComponent ? designComponent.Id : component.GetId();

        // The component's file is looked up in the workspace index by id, and its containing
        // folder becomes the creation directory.
        var path = mWorkspaceIndexService.GetFileById(componentId.ToString()).Path;
        var creationDirectory = Path.GetDirectoryName(path)!;
        mLogger.LogDebug<AutomationNamingService>(StudioLoggerConsts.AUTOPILOT,
            $"Creation directory: using component directory '{creationDirectory}' for adapter '{component.Site?.Name}'.");

        return creationDirectory;
    }

    private string GetInitialUniqueName(string initialName, string creationDirectory)
    {
        // The workspace path service turns the stripped name into a file path in the creation
        // directory. Only the file name of that path is returned, so callers get a bare name
        // without the directory.
        initialName = mNamingService.StripInvalidChars(initialName);
        initialName = mWorkspacePathService.GetNewFilePath(creationDirectory, initialName);
        return Path.GetFileName(initialName);
    }

    /// <summary>
    /// Prompts the user to provide a name for the automation.
    /// </summary>
    /// <param name="creationDirectory">The directory path where the file will be created and checked for name uniqueness.</param>
    /// <param name="cancellationToken">Signals cancellation of the request to provide a name.</param>
    private string? GetUserEnteredName(string creationDirectory, CancellationToken cancellationToken)
    {
        // The first answer is read before any check, and a cancellation right after it returns
        // null without validating.
        var name = mAutopilotController.GetUserInput("What would you like to name the automation?");
        if (cancellationToken.IsCancellationRequested)
            return null;

        do
        {
            var strippedName = mNamingService.StripInvalidChars(name);
            // A name is accepted only if stripping invalid characters would not change it and the
            // file name validation service approves it for this directory. Names with invalid
            // characters are rejected, not silently cleaned.
            if (strippedName == name && mFileNameValidationService.IsValidFileName(strippedName,
                    creationDirectory, out _))
            {
                return name;
            }

            // Re-prompts after each rejection. A cancellation noticed after a re-prompt ends the
            // loop with null, without checking that last answer.
            name = mAutopilotController.GetUserInput("That's not a valid name. Please enter a new name.");
        } while (!cancellationToken.IsCancellationRequested);

        return null;
    }

    /// <summary>
    /// Determines the container to be used for goal automation.
    /// </summary>
    /// <param name="session">The session from which to derive the container ID. Cannot be null.</param>
    /// <returns>
    /// The <see cref="ComponentIdentity"/> of the container if a single valid container is found; otherwise, <see
    /// langword="null"/>.
    /// </returns>
    private ComponentIdentity? GetGoalAutomationContainerId(IComputerUseSession session)
    {
        // Take the container ids of the first level of all created automations.
        var idsAndPaths = session.CreatedAutomationFiles
            .Select(f => new ComponentIdentity(f.Id));

        if (!idsAndPaths.Any())
            return null;

        // Only automations that are not themselves scoped containers have their containers
        // collected. idsAndPaths is a deferred query, so CreatedAutomationFiles is read again by
        // each enumeration below.
        var containerAutomations = idsAndPaths
            .Where(id => !mStudioScopedAutomationHelper.IsScopedContainer(id.ToString()));

        var ids = new List<ComponentIdentity>();

        foreach (var id in containerAutomations)
        {
            var container = mStudioScopedAutomationHelper.GetScopedContainerId(id.ToString());
            // Automations without a container are skipped and do not prevent a match.
            if (!string.IsNullOrEmpty(container))
                ids.Add(new ComponentIdentity(container));
        }

        var distinctIds = ids.Distinct();
        var otherAutomations = idsAndPaths.Except(containerAutomations);
        // A container is returned only when all collected containers are the same one and no
        // created automation is itself a scoped container. For example, A and B inside X plus C
        // with no container give X, while A in X and B in Y give null.
        if (distinctIds.Count() == 1 && !otherAutomations.Any())
            return distinctIds.First();

        return null;
    }

    private readonly IAutopilotController mAutopilotController;
    private readonly INamingService mNamingService;
    private readonly IAutopilotConfigurationService mAutopilotConfigurationService;
    private readonly IFileNameValidationService mFileNameValidationService;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IWorkspacePathService mWorkspacePathService;
    private readonly IProjectInformationService mProjectInformationService;
    private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
    private readonly ILogger mLogger;
}
