/*
 * Buddy robot manager AI service that decides whether GenAI can be used and supplies the HTTP
 * client for it. ConnectToAIServer connects to the server only when it is not already connected.
 * It then asks the endpoints service whether the robot manager's base URL offers the requested
 * GenAI endpoint, and logs a failure, optionally showing it to the user. GetAIClient returns the
 * server connection's authenticated client and turns any failure into null, which the AI engines
 * report as AI being unavailable.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using RaltaRix.Server;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;

namespace Torrovio.AI.Services;

[Service(typeof(IBuddyRobotManagerAIService), ServiceType.Dependency, SupportedContainers.Buddy)]
public class BuddyRobotManagerAIService : RobotManagerAIService, IBuddyRobotManagerAIService
{
    #region Constants and Private Variables

    private readonly ILogger mLogger;
    private readonly IServerConnectionService mServerConnectionService;
    private readonly IRobotManagerEndpointsService mRobotManagerEndpointsService;
    private readonly IMessageService mMessageService;

    public BuddyRobotManagerAIService(ILogger logger, IServerConnectionService serverConnectionService,
        IRobotManagerEndpointsService robotManagerEndpointsService,
        IDIProvider diProvider,
        IUIThreadInvoker uiThreadInvoker,
        IMessageService messageService) :
        base(logger, serverConnectionService, robotManagerEndpointsService, diProvider, uiThreadInvoker,
            messageService)
    {
        mLogger = logger;
        mServerConnectionService = serverConnectionService;
        mRobotManagerEndpointsService = robotManagerEndpointsService;
        mMessageService = messageService;
    }

    #endregion

    /// <summary>
    ///  Connect to AI Server and check that it supports the given GenAI endpoint.
    /// </summary>
    /// <param name="endPoint">GenAI endpoint.</param>
    /// <param name="showMessage">Show Message.</param>
    /// <param name="message">Error Message.</param>
    /// <returns>Status of AI connection.</returns>
    public override bool ConnectToAIServer(string endPoint, bool showMessage, out string message)
    {
        // A blank endpoint is a caller error and throws before any connection is tried.
        if (string.IsNullOrWhiteSpace(endPoint))
        {
            throw new ArgumentNullException(nameof(endPoint));
        }

        message = null;

        // An existing connection is reused; otherwise the inherited Connect runs, and its failure
        // message is passed back unchanged.
        if (!mServerConnectionService.IsConnected && !Connect(out message))
        {
            return false;
        }

        var robotManagerConfiguration = mServerConnectionService.GetServerConfigurationItem(Torrovio.RaltaRix.Configuration.ServerType.RobotManager);
        // A missing robot manager configuration passes a null base URL to the endpoint check
        // rather than failing here.
        if (mRobotManagerEndpointsService.HasEndPoint(robotManagerConfiguration?.BaseUrl, endPoint, true))
        {
            return true;
        }
        // Reached when the endpoint check fails; the message is always logged and only shown to
        // the user when showMessage is true.
        message = "Gen AI is not supported on this server.";
        mLogger.LogInformation<BuddyRobotManagerAIService>(RuntimeLoggerConsts.AI, message);
        if (showMessage)
        {
            mMessageService.ShowMessage(message);
        }
        return false;
    }

    /// <summary>
    /// Get an authenticated http client.
    /// </summary>
    /// <returns>Authenticated HTTP Client.</returns>
    public override HttpClient GetAIClient()
    {
        // Exceptions while building the client are logged and become null, and the out value from
        // the connection service is discarded.
        try
        {
            return mServerConnectionService.GetAuthenticatedHttpClient(out _);
        }
        catch (Exception ex)
        {
            mLogger.LogError<BuddyRobotManagerAIService>(RuntimeLoggerConsts.AI, ex, "Error while creating authenticated Robot Manager client.");
            return null;
        }
    }
}
