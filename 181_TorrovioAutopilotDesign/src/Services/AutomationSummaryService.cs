using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <inheritdoc cref="IAutomationSummaryService"/>
/// <summary>
/// Implements the <see cref="IAutomationSummaryService"/> interface to retrieve the summary of automations either from Copilot or from the RASL description tag of automation files.
/// </summary>
[Service(typeof(IAutomationSummaryService), ServiceType.Singleton)]
public class AutomationSummaryService : IAutomationSummaryService
{
    public AutomationSummaryService(IAutopilotPromptEngine autopilotPromptEngine,
        IAutomationSyntaxCreator automationSyntaxCreator,
        IWorkspaceIndexService workspaceIndexService,
        IFileInformationService fileInformationService,
        IMessageService messageService,
        ILogger logger)
    {
        mAutopilotPromptEngine = autopilotPromptEngine;
        mAutomationSyntaxCreator = automationSyntaxCreator;
        mWorkspaceIndexService = workspaceIndexService;
        mFileInformationService = fileInformationService;
        mMessageService = messageService;
        mLogger = logger;
    }

    /// <inheritdoc cref="IAutomationSummaryService.GetExistingSummary"/>
    public string GetExistingSummary(ComponentIdentity automationId)
    {
        if (ComponentIdentity.IsNullOrEmpty(automationId)) throw new ArgumentNullException(nameof(automationId));
        var file = mWorkspaceIndexService.GetFileById(automationId.ToString());

        return mFileInformationService.GetFileDescription(file.Path);
    }

    private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
    private readonly IAutomationSyntaxCreator mAutomationSyntaxCreator;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IFileInformationService mFileInformationService;
    private readonly IMessageService mMessageService;
    private readonly ILogger mLogger;
}
