/*
 * Sends prompts to the AI server and returns the raw response text. Each overload of
 * GetCompletionResult goes through RunEngine, which connects through the robot manager service and
 * gets an HttpClient. It then passes that client to ProcessRequest, which serializes the request
 * object, posts it to the completion URL and checks which model answered. Failures never throw out
 * of ProcessRequest: they come back as a null result with a short text in error. Subclasses can
 * override RunEngine to connect another way and still reuse ProcessRequest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.AI.Models;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;

namespace Torrovio.AI.Services;

public abstract class BaseAIEngine : IBaseAIEngine
{
    #region Constructor and Private Variables

    /// <summary>
    /// Upper bound, in bytes, set on the client's response buffer before posting; a larger reply
    /// makes the post fail, and the catch block reports it as a network error.
    /// </summary>
    private const int MAX_RESPONSE_SIZE = 16384;
    private readonly ILogger mLogger;
    private readonly IRobotManagerAIService mRobotManagerAIService;
    private readonly ISerializerService mSerializerService;
    /// <summary>
    /// One-minute timeout applied to every client in ProcessRequest; a request that takes longer
    /// ends in the catch block.
    /// </summary>
    private readonly TimeSpan mTimeOut = new TimeSpan(hours: 0, minutes: 1, seconds: 0);

    public BaseAIEngine(
        ILogger logger,
        IRobotManagerAIService robotManagerAiService,
        ISerializerService serializerService)
    {
        mLogger = logger;
        mRobotManagerAIService = robotManagerAiService;
        mSerializerService = serializerService;
    }

    #endregion

    /// <summary>
    /// Gets completion result using auto-connect.
    /// </summary>
    /// <param name="text">Prompt text.</param>
    /// <param name="error">Error details.</param>
    /// <returns>Result as formatted as JSON.</returns>
    public string GetCompletionResult(string text, object requestJson, string endPoint, out string error)
    {
        // Blank or whitespace-only prompts are rejected as well as null ones, all with
        // ArgumentNullException.
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new ArgumentNullException("text");
        }

        return GetCompletionResult(text, requestJson, endPoint, CancellationToken.None, out error);
    }

    public string GetCompletionResult(string text, object requestJson, string endPoint, CancellationToken cancellationToken, out string error)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            throw new ArgumentNullException("text");
        }

        return RunEngine(text, requestJson, endPoint, cancellationToken, out error);
    }

    public IEnumerable<string> GetCompletionResult(IEnumerable<string> requests, object requestJson, string endPoint, out string error)
        => GetCompletionResult(requests, requestJson, endPoint, CancellationToken.None,  out error);

    public IEnumerable<string> GetCompletionResult(IEnumerable<string> text, object requestJson, string endPoint, CancellationToken cancellationToken, out string error)
    {
        // A null or empty sequence is rejected before any request is sent.
        if (text == null || !text.Any())
        {
            throw new ArgumentNullException("text");
        }

        var results = new List<string>();

        // Prompts go out one at a time in sequence order, each through its own connect-and-post
        // cycle.
        foreach (var promptText in text)
        {
            string singleResultPrompt = RunEngine(promptText, requestJson, endPoint, cancellationToken, out var localerror);

            // The first prompt that gives a blank result or any error stops the loop and returns
            // null, discarding the results already collected; a blank result with no error leaves
            // error null as well.
            if (string.IsNullOrWhiteSpace(singleResultPrompt) || !string.IsNullOrWhiteSpace(localerror))
            {
                error = localerror;
                return null;
            }

            results.Add(singleResultPrompt);
        }

        error = null;
        return results;
    }

    [ExcludeFromCodeCoverage] // Requires Robot to be connected to AI server.
    protected internal virtual string RunEngine(string text, object requestJson, string endPoint, CancellationToken cancellationToken, out string error)
    {
        mLogger.LogDebug<BaseAIEngine>(RuntimeLoggerConsts.AI, "AI Request: Sending AI request with prompt: " + text);
        // Connects without showing a message and discards the connect message; a failed
        // connection, or a client that is null or not an HttpClient, gives the fixed "AI is not
        // available." error.
        if (!mRobotManagerAIService.ConnectToAIServer(endPoint, false, out string message) ||
            mRobotManagerAIService.GetAIClient() is not HttpClient client)
        {
            error = "AI is not available.";
            return null;
        }

        return ProcessRequest(client, requestJson, endPoint, cancellationToken, out error);
    }

    /// <summary>
    /// Send request to AI server.
    /// </summary>
    /// <param name="client">Authenticated http client.</param>
    /// <param name="requestJson">JSON request.</param>
    /// <param name="error">Error details.</param>
    /// <returns>Formatted JSON result.</returns>
    [ExcludeFromCodeCoverage] // Requires Robot to be connected to AI server.
    protected internal string ProcessRequest(HttpClient client, object requestJson, string endPoint, CancellationToken cancellationToken, out string error)
    {
        error = null;
        // The client passed in is disposed when this method returns, whatever the outcome, so the
        // caller cannot use it again.
        using (client)
        {
            client.MaxResponseContentBufferSize = MAX_RESPONSE_SIZE;
            client.Timeout = mTimeOut;
            var requestJsonFormatted = mSerializerService.Serialize(requestJson);
            string resultString = null;
            try
            {
                using (var content = new StringContent(requestJsonFormatted, Encoding.UTF8, "application/json"))
                {
                    // The post blocks on Result, and the URL comes from the base robot manager
                    // service even when a subclass connected through another service;
                    // cancellation, timeout and transport faults surface as exceptions handled
                    // below.
                    using (var httpResponse = client.PostAsync(mRobotManagerAIService.GetAICompletionUrl(endPoint), content, cancellationToken).Result)
                    {
                        if (httpResponse.IsSuccessStatusCode)
                        {
                            // On success the raw body string is what gets returned; deserializing
                            // it here only feeds the model check.
                            resultString = httpResponse.Content.ReadAsStringAsync().Result;
                            if (!string.IsNullOrWhiteSpace(resultString))
                            {
                                var aiResponse = mSerializerService.Deserialize<AIResponseData>(resultString);

                                // The warning fires when the applied model name does not contain
                                // the requested one, ignoring case: requested "model-a" with
                                // applied "model-a-v2" passes, applied "model-b" warns.
                                if (aiResponse?.GenAIModel != null && !aiResponse.GenAIModel.AppliedModel.Contains(aiResponse.GenAIModel.RequestedModel, StringComparison.OrdinalIgnoreCase))
                                {
                                    mLogger.LogWarning<BaseAIEngine>(RuntimeLoggerConsts.AI,
                                        $"An unexpected GenAI model was used for this request. Expected model: {aiResponse.GenAIModel.RequestedModel}, Actual model used: {aiResponse.GenAIModel.AppliedModel}.");
                                }
                            }
                            mLogger.LogDebug<BaseAIEngine>(RuntimeLoggerConsts.AI, "AI Response: " + resultString);
                        }
                        else
                        {
                            // On a failure status resultString stays null and error becomes the
                            // enum name of the status code, such as "InternalServerError"; only a
                            // 500 is probed for extra detail to log.
                            if (TryGetInternalServerErrorMessage(httpResponse, out var message))
                            {
                                mLogger.LogError<BaseAIEngine>(RuntimeLoggerConsts.AI, "GenAI Execution Error: " + message);
                            }
                            error = $"{httpResponse.StatusCode}";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the blocking Result calls or from parsing an
                // error body, is logged and turned into this fixed error with a null result.
                mLogger.LogError<BaseAIEngine>(RuntimeLoggerConsts.AI, ex, "Error occurred while sending request to AI.");
                error = "Network error occurred.";
                return null;
            }
            return resultString;
        }
    }
    #region Private Methods

    private bool TryGetInternalServerErrorMessage(HttpResponseMessage httpResponse, out string message)
    {
        message = null;

        // Only a 500 response is read for details; any other status returns false without touching
        // the body.
        if (httpResponse.StatusCode != HttpStatusCode.InternalServerError) return false;

        //Got an internal server error so try deserializing the response content to get more information about the error
        var errorObject = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result) as JObject;
        // Takes the message of the first errorDetails entry; a body that is not a JSON object
        // gives null, and a blank message makes the method return false.
        message = errorObject?.SelectToken("errorDetails[0].message")?.ToString();

        return !string.IsNullOrWhiteSpace(message);
    }

    #endregion
}
