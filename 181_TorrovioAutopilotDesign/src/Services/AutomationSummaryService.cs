/*
 * Provides automation summaries in two ways: reading the description already stored in an
 * automation's file, or generating a new one. Generation turns the automation document into RASL
 * syntax, places it into a prompt's rasl placeholder and runs that prompt through the autopilot
 * prompt engine. A failed prompt is logged and yields null.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using Torrovio.AI.Models;
using Torrovio.Design;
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
        // An empty identity throws. Otherwise the id is resolved to a file through the workspace
        // index, and the description is read from that file's path.
        if (ComponentIdentity.IsNullOrEmpty(automationId)) throw new ArgumentNullException(nameof(automationId));
        var file = mWorkspaceIndexService.GetFileById(automationId.ToString());

        return mFileInformationService.GetFileDescription(file.Path);
    }

    /// <inheritdoc cref="IAutomationSummaryService.GenerateSummary"/>
    public string? GenerateSummary(IAutomator automator)
    {
        if (automator == null) throw new ArgumentNullException(nameof(automator));
        // The automation document must be an IDesignAutomationDocument, or the cast throws before
        // any prompt is built. Syntax creation runs outside the try block, so its exceptions reach
        // the caller.
        var syntax = mAutomationSyntaxCreator.CreateSyntax((IDesignAutomationDocument)automator.AutomationDocument);
        var prompt = new PromptData
        {
            Area = PromptMapConsts.AUTOPILOT,
            PromptKey = PromptMapConsts.GENERATE_AUTOMATION_SUMMARY,
            Placeholders = new Dictionary<string, string> { { "rasl", syntax.ToString() } }
        };
        // Only failures of the prompt call are caught and reported as null, so callers must handle
        // a missing summary.
        try
        {
            return mAutopilotPromptEngine.ExecutePrompt(prompt);
        }
        catch (Exception e)
        {
            mLogger.LogError(StudioLoggerConsts.AUTOPILOT, e, $"Generating the automation summary failed: {e.Message}");
            return null;
        }
    }

    private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
    private readonly IAutomationSyntaxCreator mAutomationSyntaxCreator;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IFileInformationService mFileInformationService;
    private readonly IMessageService mMessageService;
    private readonly ILogger mLogger;
}
