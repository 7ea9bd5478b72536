/*
 * Buddy variant of the AI engine: it overrides RunEngine so that connecting and getting the
 * HttpClient go through the Buddy robot manager service. It then hands the client to the shared
 * ProcessRequest, which still builds the completion URL from the base robot manager service.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;

namespace Torrovio.AI.Services;

[Service(typeof(IBuddyAIEngine), ServiceType.Dependency, SupportedContainers.Buddy)]
public class BuddyAIEngine : BaseAIEngine, IBuddyAIEngine
{
    #region Constants and Private Variables

    private readonly ILogger mLogger;
    private readonly IBuddyRobotManagerAIService mBuddyRobotManagerAIService;

    #endregion

    #region Constructors

    public BuddyAIEngine(ILogger logger,
        IRobotManagerAIService robotManagerAiService,
        ISerializerService serializerService,
        IBuddyRobotManagerAIService buddyRobotManagerAIService) :
        base(logger, robotManagerAiService, serializerService)
    {
        mLogger = logger;
        mBuddyRobotManagerAIService = buddyRobotManagerAIService;
    }
    
    #endregion

    #region protected methods

    [ExcludeFromCodeCoverage] // Requires Robot to be connected to AI server.
    protected internal override string RunEngine(string text, object requestJson, string endPoint, CancellationToken cancellationToken, out string error)
    {
        mLogger.LogDebug<BaseAIEngine>(RuntimeLoggerConsts.AI, "Sending AI request with prompt: " + text);
        // Same connect rule as the base engine: either a failed connection or a missing HttpClient
        // gives the fixed "AI is not available." error, and the connect message is dropped.
        if (!mBuddyRobotManagerAIService.ConnectToAIServer(endPoint, false, out string message) ||
            mBuddyRobotManagerAIService.GetAIClient() is not HttpClient client)
        {
            error = "AI is not available.";
            return null;
        }

        return ProcessRequest(client, requestJson, endPoint, cancellationToken, out error);
    }

    #endregion
}
