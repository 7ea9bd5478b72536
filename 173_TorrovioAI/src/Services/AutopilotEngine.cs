/*
 * Sends a user prompt to a generative AI endpoint through the robot manager client and returns the
 * reply text, or null with an error saying why. Both public overloads lead into RunEngine.
 * RunEngine checks the connection, builds a string form and posts it. It turns empty replies into
 * an error and logs when the applied model differs from the requested one. An optional monitor,
 * looked up on every run, hears of the prompt before the request and of the outcome after it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.Utils.Extensions;
using Torrovio.AI.Models;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;
using Torrovio.Core;
using Torrovio.RaltaRix;

namespace Torrovio.AI.Services;

/// <summary>
/// Autopilot Engine is a component which generates the prediction result based on user input
/// </summary>
[Service(typeof(IAutopilotEngine), ServiceType.Singleton, SupportedContainers.CoreDotNetContainer | SupportedContainers.HubDotNetContainer | SupportedContainers.ManageDotNetContainer | SupportedContainers.SmartHubDotNetContainer)]
public class AutopilotEngine : IAutopilotEngine
{
    private readonly IDIProvider mDiProvider;
    private readonly ILogger mLogger;
    private readonly IAutopilotConnectionService mAutopilotConnectionService;
    private readonly IRobotManagerClientService mRobotManagerClientService;
    /// <summary>
    /// Reassigned at the start of each run; stays null when no monitor is registered, and then
    /// notifications are skipped.
    /// </summary>
    private IAutopilotMonitor? mAutopilotMonitor;

    /// <inheritdoc cref="IAutopilotEngine"/>
    public AutopilotEngine(IDIProvider diProvider, ILogger logger, IAutopilotConnectionService autopilotConnectionService, IRobotManagerClientService robotManagerClientService)
    {
        mDiProvider = diProvider;
        mLogger = logger;
        mAutopilotConnectionService = autopilotConnectionService;
        mRobotManagerClientService = robotManagerClientService;
    }

    /// <inheritdoc/>
    public string? Model { get; set; }

    /// <inheritdoc/>
    public string? GetCompletionResult(PromptData promptData, out AIRequestError? error)
    {
        if (promptData == null)
        {
            throw new ArgumentNullException(nameof(promptData));
        }

        // Delegates with a token that never cancels.
        return GetCompletionResult(promptData, CancellationToken.None, out error);
    }

    /// <inheritdoc/>
    public string? GetCompletionResult(PromptData promptData, CancellationToken cancellationToken, out AIRequestError? error)
    {
        if (promptData == null)
        {
            throw new ArgumentNullException(nameof(promptData));
        }

        return RunEngine(promptData, cancellationToken, out error);
    }

    /// <summary>
    /// On success returns the reply text with error left null, even if the reply has no
    /// responseData field; on a refused or empty reply returns null and sets error.
    /// </summary>
    private string? RunEngine(PromptData promptData, CancellationToken cancellationToken, out AIRequestError? error)
    {
        string? responseString = null;
        string? response = null;
        error = null;

        // Resolved before the try block so the finally clause also reports the early return for a
        // lost connection.
        mAutopilotMonitor = mDiProvider.TryGetInstance<IAutopilotMonitor>();
        mAutopilotMonitor?.NotifyPrompt(promptData.UserPrompt);

        try
        {
            if (!mAutopilotConnectionService.IsConnected)
            {
                // Returns before any request is sent; the finally block still notifies the
                // monitor, passing null reply values.
                error = new AIRequestError { Message = "AI is not available.", StatusCode = ServerStatusCode.ServiceUnavailable };
                return null;
            }
            
            mLogger.LogDebug<AutopilotEngine>(RuntimeLoggerConsts.AUTOPILOT, $"AI Request: Performing Autopilot request - {promptData.PromptKey}.");
        
            // Every value is a string: the user prompt is Base64-encoded and the boolean becomes
            // "True" or "False".
            var data = new Dictionary<string, string>
            {
                { "model", promptData.Model ?? Model! },
                { "userPrompt", promptData.UserPrompt.ToBase64() },
                { "skipDataMasking", promptData.SkipDataMasking.ToString() }
            };
            
            // Local prompts send the system prompt text itself; otherwise the server gets a prompt
            // key and version to look the prompts up.
            if (promptData.UseLocalPrompts)
            {
                data["systemPrompt"] = promptData.SystemPrompt.ToBase64();
            }
            else 
            {
                data["promptVersion"] = promptData.PromptsVersion;
                data["promptKey"] = promptData.RMPromptId;

                // The file list is sent only when it has non-blank content.
                if (!string.IsNullOrWhiteSpace(promptData.SystemPromptIdList))
                {
                    data["systemPromptFiles"] = promptData.SystemPromptIdList;
                }
            }
            
            response = mRobotManagerClientService.SendRequest(data, "generativeAI", HttpMethod.Post, cancellationToken, out string? errorContent);
        
            // A null or empty reply counts as a failure whatever the status code.
            if (string.IsNullOrEmpty(response))
            {
                // Intercept runtime exceptions thrown from LLMs / OpenAI, specifically 500 Internal Server cases,
                // to return them to the client more gracefully, and so that threads are not interrupted

                if (TryGetInternalServerErrorMessage(out var message))
                {
                    mLogger.LogError<AutopilotEngine>(RuntimeLoggerConsts.AUTOPILOT, $"GenAI Execution Error: {message}");
                    error = new AIRequestError { Message = "Unrecognized response from AI, unable to continue.", StatusCode = ServerStatusCode.InternalServerError };
                }
                else
                {
                    // Status falls back to 0 when the client has recorded no response.
                    error = new AIRequestError { Message = errorContent, StatusCode = mRobotManagerClientService.LastResponse?.StatusCode ?? 0 };
                }
                
                return null;
            }

            dynamic? responseObject = JsonConvert.DeserializeObject(response);

            // The comparison runs only when both fields are present; otherwise it is skipped
            // without a log.
            if (responseObject?.GenAIModel?.Applied != null && responseObject.GenAIModel.Requested != null)
            {
                string actualModelUsed =
                    responseObject.GenAIModel.Applied.ToString();

                string expectedModel = 
                    responseObject.GenAIModel.Requested.ToString();

                // Case-insensitive substring match, so an applied "Alpha-V2-Mini" against a
                // requested "alpha-v2" logs nothing, while the reverse pair would log a warning.
                if (!actualModelUsed.Contains(expectedModel, StringComparison.OrdinalIgnoreCase))
                {
                    mLogger.LogWarning<AutopilotEngine>(RuntimeLoggerConsts.AUTOPILOT, $"An unexpected GenAI model was used for this request. Expected model: {expectedModel}, Actual model used: {actualModelUsed}.");
                }
            }
            
            // Takes the value of the responseData token, or null if that field is absent.
            responseString = responseObject?.responseData?.Value;
            
            return responseString;
        }
        finally
        {
            // Runs on every exit path, exceptions included, passing whatever reply values were set
            // by then.
            mAutopilotMonitor?.NotifyResponse(promptData.UserPrompt, responseString, response);
        }
    }

    /// <summary>
    /// True only when the last response was a 500 and its body is a JSON object whose first
    /// errorDetails entry has a non-blank message.
    /// </summary>
    private bool TryGetInternalServerErrorMessage(out string? message)
    {
        message = null;
    
        if (mRobotManagerClientService.LastResponse?.StatusCode != ServerStatusCode.InternalServerError)
        {
            return false;
        }

        // A body that parses to something other than an object gives null here, so message stays
        // null and the result is false.
        var jsonData = JsonConvert.DeserializeObject(mRobotManagerClientService.LastResponse.Content) as JObject;
        message = jsonData?.SelectToken("errorDetails[0].message")?.ToString();

        return !string.IsNullOrWhiteSpace(message);
    }
}
