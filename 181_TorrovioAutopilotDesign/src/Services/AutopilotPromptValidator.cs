/*
 * Checks that a user prompt is non-blank and that its tokens plus the system prompt's tokens fit
 * within the maximum given by the prompt map service. The string overload counts the system
 * prompt's tokens and passes the count to the numeric overload. The numeric overload does the
 * checks, sets errorMessage and logs any prompt over the limit.
 */
using Torrovio.AI.Services;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;

namespace Torrovio.Autopilot.Design.Services;

[Service(typeof(IAutopilotPromptValidator), ServiceType.Static, SupportedContainers.Studio)]
public class AutopilotPromptValidator : IAutopilotPromptValidator
{
    private readonly ITokenizer mTokenizer;
    private readonly ILogger mLogger;
    private readonly IPromptMapService mPromptMapService;

    private const string EMPTY_PROMPT = "User prompt is empty.";

    public AutopilotPromptValidator(ITokenizer tokenizer, ILogger logger, IPromptMapService promptMapService)
    {
        mTokenizer = tokenizer;
        mLogger = logger;
        mPromptMapService = promptMapService;
    }

    public bool ValidatePrompt(string userPrompt, string systemPrompt, out string errorMessage)
    {
        if (userPrompt == null)
        {
            throw new ArgumentNullException(nameof(userPrompt));
        }

        if (systemPrompt == null)
        {
            throw new ArgumentNullException(nameof(systemPrompt));
        }

        int systemPromptTokens = mTokenizer.CountTokens(systemPrompt);
        return ValidatePrompt(userPrompt, systemPromptTokens, out errorMessage);
    }

    public bool ValidatePrompt(string userPrompt, int systemPromptTokens, out string errorMessage)
    {
        if (userPrompt == null)
        {
            throw new ArgumentNullException(nameof(userPrompt));
        }

        // Null prompts and negative counts throw rather than returning false.
        if (systemPromptTokens < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(systemPromptTokens));
        }

        // errorMessage is empty on success and set before every false return.
        errorMessage = string.Empty;
        // Whitespace-only prompts are rejected before any tokenizing.
        if (string.IsNullOrWhiteSpace(userPrompt))
        {
            errorMessage = EMPTY_PROMPT;
            return false;
        }

        int maxTokens = mPromptMapService.GetMaxTokens();
        int userPromptTokens = mTokenizer.CountTokens(userPrompt);
        int totalTokens = userPromptTokens + systemPromptTokens;
        // The limit is inclusive. With a maximum of 4000 and a 1200-token system prompt, a
        // 2800-token user prompt passes, while 2801 tokens make a total of 4001 and fail.
        if (totalTokens > maxTokens)
        {
            errorMessage = "User prompt is too long.";
            mLogger.LogError<AutopilotPromptValidator>(StudioLoggerConsts.AUTOPILOT, $"{errorMessage} Prompt measures {totalTokens} tokens and exceeds limit of {maxTokens} tokens.");
            return false;
        }

        return true;
    }
}
