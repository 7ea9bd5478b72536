/*
 * At startup, reads two web request timeouts and a keep-alive flag stored under the name
 * "WebRequest", logs them, and passes the same three values to RESTClient and RESTTransfer. When
 * the load reports failure, a new model with its own default values is used instead.
 */
using RaltaRix.Server.Clients;
using Torrovio.Core.Models;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Design.Services;

[Service(typeof(IWebRequestConfigInitializer))]
public class WebRequestConfigInitializer : IWebRequestConfigInitializer, IStartupInitialization
{
    private readonly IConfigurationService mConfigurationService;
    private readonly ILogger mLogger;

    public WebRequestConfigInitializer(IConfigurationService configurationService, ILogger logger)
    {
        mConfigurationService = configurationService;
        mLogger = logger;
    }

    public void Initialize()
    {
        // Only a false return is handled here; an exception thrown by Load propagates, and neither
        // client is initialised.
        if (!mConfigurationService.Load<WebRequestConfigModel>("WebRequest",
                out var webRequestModel))
            webRequestModel = new WebRequestConfigModel();
        mLogger.LogInformation<WebRequestConfigInitializer>(SharedLoggerConsts.CONFIGURATION,
            $"WebRequest values - WebRequestTimeout: '{webRequestModel.WebRequestTimeout}', WebRequestReadWriteTimeout: '{webRequestModel.WebRequestReadWriteTimeout}', WebRequestKeepAlive: '{webRequestModel.WebRequestKeepAlive}'.");

        // Both static clients receive identical values, in the order timeout, read/write timeout,
        // keep-alive.
        RESTClient.Initialize(webRequestModel.WebRequestTimeout,
            webRequestModel.WebRequestReadWriteTimeout, webRequestModel.WebRequestKeepAlive);
        RESTTransfer.Initialize(webRequestModel.WebRequestTimeout,
            webRequestModel.WebRequestReadWriteTimeout, webRequestModel.WebRequestKeepAlive);
    }
}
