/*
 * Runs a named Autopilot prompt through the AI engine and returns the sanitized JSON reply or a
 * deserialized object. Every overload ends in the three-argument string ExecutePrompt, which
 * resolves the user prompt, model and system prompt from the prompt map service and checks the
 * token budget. It then fills in either the system prompt text or remote prompt ids before calling
 * the engine. Overloads without a token create one that is cancelled by the controller's
 * CancellationRequested event, and the generic overloads deserialize the string result. Errors and
 * empty replies give null, and user-facing failures are reported through the controller rather
 * than thrown.
 */
#nullable disable
using Torrovio.AI.Models;
using Torrovio.AI.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Threading;

namespace Torrovio.Autopilot.Design.Services;

[Service(typeof(IAutopilotPromptEngine), ServiceType.Static, SupportedContainers.Studio)]
public class AutopilotPromptEngine : IAutopilotPromptEngine
{
    private readonly IAutopilotEngine mAutopilotEngine;
    private readonly IPromptMapService mPromptMapService;
    private readonly IFeatureSwitchService mFeatureSwitchService;
    private readonly IPromptHelper mPromptHelper;
    private readonly ISerializerService mSerializerService;
    private readonly ILogger mLogger;
    private readonly IAutopilotConfigurationService mAutopilotConfigurationService;
    private readonly IAutopilotPromptValidator mAutopilotPromptValidator;
    private readonly IAutopilotController mAutopilotController;
    private readonly IAutopilotConnectionService mAutopilotConnectionService;
    /// <summary>
    /// Cached result of UseLocalPrompts; null until the property is first read.
    /// </summary>
    private bool? mUseLocalPrompts;
    private const string USE_LOCAL_PROMPTS = "UseLocalPrompts";
    /// <summary>
    /// Shown to the user when validation fails for any prompt key other than GetAutomationSteps and
    /// CandidateElements, which get PAGE_TOO_BIG instead.
    /// </summary>
    protected internal const string EXCEEDS_LIMIT = "Autopilot message exceeds token size.";
    protected internal const string PAGE_TOO_BIG = "Autopilot is unable to analyze this application as the control hierarchy for the current page/screen is too large.";

    public AutopilotPromptEngine(IAutopilotEngine autopilotEngine, IPromptMapService promptMapService,
        IFeatureSwitchService featureSwitchService, IPromptHelper promptHelper, ISerializerService serializerService,
        ILogger logger, IAutopilotConfigurationService autopilotConfigurationService,
        IAutopilotPromptValidator autopilotPromptValidator, IAutopilotController autopilotController,
        IAutopilotConnectionService autopilotConnectionService)
    {
        mAutopilotEngine = autopilotEngine;
        mPromptMapService = promptMapService;
        mFeatureSwitchService = featureSwitchService;
        mPromptHelper = promptHelper;
        mSerializerService = serializerService;
        mLogger = logger;
        mAutopilotConfigurationService = autopilotConfigurationService;
        mAutopilotPromptValidator = autopilotPromptValidator;
        mAutopilotController = autopilotController;
        mAutopilotConnectionService = autopilotConnectionService;
    }

    private bool UseLocalPrompts
    {
        get
        {
            // Evaluated once per instance: local prompts are used when the feature switch is on or
            // the connection does not support prompt versions, and later changes to either are not
            // picked up.
            mUseLocalPrompts ??= mFeatureSwitchService.IsEnabled(USE_LOCAL_PROMPTS)
                                 || !mAutopilotConnectionService.SupportsPromptVersion;

            return mUseLocalPrompts.Value;
        }
    }

    public T? ExecutePrompt<T>(PromptData promptData)
    {
        return ExecutePrompt<T>(promptData, PromptExecutionOptions.Defaults);
    }

    public T? ExecutePrompt<T>(PromptData promptData, PromptExecutionOptions options)
    {
        if (promptData == null)
        {
            throw new ArgumentNullException(nameof(promptData));
        }
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        // The source is tied to the controller's CancellationRequested event only for this call;
        // the handler is removed in finally before the using disposes the source, so a late
        // request cannot reach a disposed source.
        using var tokenSource = new CancellationTokenSource();
        EventHandler cancellationRequestedHandler = (_, _) => tokenSource.Cancel();
        mAutopilotController.CancellationRequested += cancellationRequestedHandler;

        try
        {
            var result = ExecutePrompt<T>(promptData, tokenSource.Token, options);
            // A cancellation raised while the engine was running discards the reply, so a
            // cancelled call returns default even if a result arrived.
            return tokenSource.IsCancellationRequested ? default : result;
        }
        finally
        {
            mAutopilotController.CancellationRequested -= cancellationRequestedHandler;
        }
    }

    public T? ExecutePrompt<T>(PromptData promptData, CancellationToken cancellationToken)
    {
        return ExecutePrompt<T>(promptData, cancellationToken, PromptExecutionOptions.Defaults);
    }

    public T? ExecutePrompt<T>(PromptData promptData, CancellationToken cancellationToken, PromptExecutionOptions options)
    {
        if (promptData == null)
        {
            throw new ArgumentNullException(nameof(promptData));
        }
        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        string? jsonResult = ExecutePrompt(promptData, cancellationToken, options);

        // Null or blank text covers validation failure, errors and cancellation, and it becomes
        // default(T) without calling the serializer; deserialization exceptions are not caught
        // here.
        return string.IsNullOrWhiteSpace(jsonResult) ? default : mSerializerService.Deserialize<T>(jsonResult);

    }

    public string? ExecutePrompt(PromptData promptData)
    {
       if (promptData == null)
       {
           throw new ArgumentNullException(nameof(promptData));
       }
       
        using var tokenSource = new CancellationTokenSource();
        EventHandler cancellationRequestedHandler = (_, _) => tokenSource.Cancel();
        mAutopilotController.CancellationRequested += cancellationRequestedHandler;

        try
        {
            var result = ExecutePrompt(promptData, tokenSource.Token);
            // The same rule applies as in the generic overload: a cancellation during the call
            // gives null.
            return tokenSource.IsCancellationRequested ? null : result;
        }
        finally
        {
            mAutopilotController.CancellationRequested -= cancellationRequestedHandler;
        }
    }

    public string? ExecutePrompt(PromptData promptData, CancellationToken cancellationToken)
    {
        if (promptData == null)
        {
            throw new ArgumentNullException(nameof(promptData));
        }
        // With a caller-supplied token the controller's cancel event is not hooked, so only that
        // token can cancel the request.
        return ExecutePrompt(promptData, cancellationToken, PromptExecutionOptions.Defaults);
    }

    public string? ExecutePrompt(PromptData promptData, CancellationToken cancellationToken, PromptExecutionOptions options)
    {
        if (promptData == null)
        {
            throw new ArgumentNullException(nameof(promptData));
        }

        if (options == null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        //always map user prompt from map service
        promptData.UserPrompt = mPromptMapService.GetUserPrompt(promptData.Area, promptData.PromptKey, promptData.Placeholders);
        // The map service overwrites any UserPrompt, Model, UseLocalPrompts and SkipDataMasking
        // already on promptData, so only Area, PromptKey, Placeholders and ClassifierFiles come
        // from the caller.
        promptData.Model = mPromptMapService.GetAIModel(promptData.Area, promptData.PromptKey);
        promptData.UseLocalPrompts = UseLocalPrompts;
        promptData.SkipDataMasking = mPromptMapService.ShouldSkipDataMasking(promptData.Area, promptData.PromptKey);
        // The engine's Model is set before every request, so a blank map entry falls back to the
        // configured model rather than the one used by the previous prompt.
        mAutopilotEngine.Model = string.IsNullOrWhiteSpace(promptData.Model) ? mAutopilotConfigurationService.Model : promptData.Model;
        string? jsonResult = null;

        try
        {
            // A null or empty ClassifierFiles array counts as not available.
            bool areClassifierFilesAvailable = promptData.ClassifierFiles is { Length: > 0 };
            // Try to get system prompt from the classifier files if available, otherwise use the local/remote one
            var systemPrompt = areClassifierFilesAvailable
                ? mPromptMapService.GetSystemPrompt(promptData.ClassifierFiles!)
                : mPromptMapService.GetSystemPrompt(promptData.Area, promptData.PromptKey);

            // Validate the prompt
            if (!mAutopilotPromptValidator.ValidatePrompt(promptData.UserPrompt!, systemPrompt, out string? errorMessage))
            {
                // errorMessage is ignored, and the prompt key alone picks the text, even for an
                // empty prompt. The engine is never called, and null is returned.
                string? responseText = promptData.PromptKey is "GetAutomationSteps" or "CandidateElements" ? PAGE_TOO_BIG : EXCEEDS_LIMIT;
                mAutopilotController.AddResponse(responseText);
                return null;
            }

            if (UseLocalPrompts)
            {
                // Local mode sends the full system prompt text. Remote mode sends ids and the
                // prompts version instead and leaves SystemPrompt as it was, although validation
                // above still measured the text.
                promptData.SystemPrompt = systemPrompt;
            }
            else
            {
                if (areClassifierFilesAvailable)
                {
                    // If classifier files are available, get the corresponding system prompt ids
                    var systemPromptIds = mPromptMapService.GetClassifierFileIds(promptData.PromptKey, promptData.ClassifierFiles!);
                    // Ids are joined with commas, so ids 3 and 7 become "3,7"; an empty id list
                    // gives an empty string.
                    promptData.SystemPromptIdList = string.Join(",", systemPromptIds);
                }

                promptData.RMPromptId = mPromptMapService.GetPromptId(promptData.Area, promptData.PromptKey);
                promptData.PromptsVersion = mPromptMapService.GetPromptsVersion();
            }

            // The error out value is not inspected; an empty result is the only failure signal
            // checked.
            jsonResult = mAutopilotEngine.GetCompletionResult(promptData, cancellationToken, out AIRequestError? error);

            if (string.IsNullOrEmpty(jsonResult))
            {
                // The generic message is suppressed when the caller turns off ShowInternalError or
                // the request was cancelled; either way null is returned below.
                if (options.ShowInternalError && !cancellationToken.IsCancellationRequested)
                {
                    mAutopilotController.AddResponse("Unrecognized response from AI, unable to continue.");
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from mapping, validation or the engine is logged with the prompt key
            // and turned into a null result.
            mLogger.LogError<AutopilotPromptEngine>(StudioLoggerConsts.AUTOPILOT, ex, $"Error trying to execute prompt key: {promptData.PromptKey}");
            return null;
        }

        // Non-empty replies pass through the prompt helper with the "json" format before being
        // returned.
        return string.IsNullOrEmpty(jsonResult) ? null : mPromptHelper.SanitizeResponse(jsonResult, "json");
    }
}
