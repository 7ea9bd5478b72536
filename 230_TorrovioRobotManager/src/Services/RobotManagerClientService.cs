/*
 * Sends a JSON request to a named server endpoint, blocks until the reply arrives, and returns the
 * reply body when the status is a success. Each call resolves the endpoint name against the server
 * URL and sends a POST for HttpMethod.Post and a GET for any other method. The status, mapped onto
 * ServerStatusCode, and the body are recorded in LastResponse, which every call rewrites. Apart
 * from a blank endpoint, failures never throw. They return null, either with error set when no
 * reply arrived, or with error null and LastResponse holding the failing status.
 */
using Newtonsoft.Json;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix.Configuration;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using RaltaRix.Server;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using RaltaRix.Utils.Extensions;
using RaltaRix;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Service class to handle client/robot-level operations.
    /// </summary>    
    [ExcludeFromCodeCoverage]
    [Service(typeof(IRobotManagerClientService), ServiceType.Exclusive, SupportedContainers = Constants.ALL)]
    public class RobotManagerClientService : IRobotManagerClientService
    {
        #region Static Members

        /// <summary>
        /// A default time span for waiting the client request
        /// </summary>
        private static readonly TimeSpan mRequestTimeSpan = new TimeSpan(0, 10, 0);

        #endregion
       
        #region Constructor and Variables

        private readonly ILogger mLogger;
        private readonly IServerConnectionService mServerConnectionService;
        private readonly IRobotManagerEndpointsService mRobotManagerEndpointsService;

        public RobotManagerClientService(ILogger logger, IServerConnectionService serverConnectionService, IRobotManagerEndpointsService robotManagerEndpointsService)
        {
            mLogger = logger;
            mServerConnectionService = serverConnectionService;
            mRobotManagerEndpointsService = robotManagerEndpointsService;
        }

        #endregion

        /// <summary>
        /// Last response form server
        /// </summary>
        public RobotManagerResponse LastResponse { get; private set; }

        #region Public Methods

        /// <summary>
        /// Sends a given request to the server.        
        /// </summary>
        /// <param name="requestJson">Request data</param>
        /// <param name="endpoint">Endpoint to send the request</param>
        /// <param name="method"><see cref="HttpMethod"/></param>
        /// <param name="cancellationToken"><see cref="System.Threading.CancellationToken"/></param>
        /// <param name="error">Stores error message in case of error</param>
        /// <returns>Json string</returns>
        public string SendRequest(object requestJson, string endpoint, HttpMethod method, System.Threading.CancellationToken cancellationToken, out string error)
        {
            // A blank endpoint is the only input that throws; every other failure comes back as
            // null.
            if (string.IsNullOrWhiteSpace(endpoint))
            {
                throw new ArgumentNullException(nameof(endpoint));
            }

            error = null;
            // Cleared first, so a call that returns early or gets no reply never leaves the
            // previous response visible.
            LastResponse = null;

            var client = mServerConnectionService.GetAuthenticatedHttpClient(out _);

            // The using block disposes this client when the call ends, including on early returns.
            // Its timeout is set to the static ten-minute span before sending.
            using (client)
            {
                // this timeout is only for the client
                client.Timeout = mRequestTimeSpan;

                // Serialize the request data into json.
                string json = JsonConvert.SerializeObject(requestJson);

                // Stays null unless a success status is read, and it is what the method finally
                // returns.
                string resultJson = null;


                using (StringContent stringContent = new StringContent(json, System.Text.Encoding.UTF8, "application/json"))
                {
                    endpoint = mRobotManagerEndpointsService.GetEndpoint(mServerConnectionService.ServerUrl, endpoint, false);
                    // An endpoint name that does not resolve returns null with error and
                    // LastResponse both still null.
                    if (endpoint == null)
                    {
                        return null;
                    }
                    var url = RESTClient.BuildUrl(mServerConnectionService.ServerUrl, endpoint);

                    try
                    {
                        HttpResponseMessage response = null;
                       
                        // Any method other than Post, such as Put or Delete, is sent as a GET, and
                        // the serialized body is not sent.
                        if (method == HttpMethod.Post)
                        {
                           response = client.PostAsync(url, stringContent,cancellationToken).Result;
                        }
                        else 
                        {
                            response = client.GetAsync(url, cancellationToken).Result;
                        }

                        using (response)
                        {
                            // At client end, convert the response code into NEO BPM SERVER codes as response code range 
                            // of .NET clients are broder than NEO BPM SERVER.
                            var statusCode = GetServerStatusCode(response.StatusCode);

                            // get the response.
                            if (response.IsSuccessStatusCode)
                            {
                                resultJson = response.Content.ReadAsStringAsync().Result;

                                LastResponse = new RobotManagerResponse()
                                {
                                    Content = resultJson,
                                    StatusCode = statusCode
                                };
                            }
                            else
                            {
                                ///When a request has not succeeded, don't really know (as of yet) what the expected response type could be. 
                                ///Its vital that the error type response is set to avoid mis-interpretion of a actual request response 
                                ///if the "status code" is not checked.
                                try
                                {
                                    // On a failing status the body is still kept with the mapped
                                    // code. The method returns null with error unset, so callers
                                    // must read LastResponse.StatusCode to see what happened.
                                    LastResponse = new RobotManagerResponse()
                                    {
                                        Content = response.Content.ReadAsStringAsync().Result,
                                        StatusCode = statusCode
                                    };
                                    mLogger.LogError<RobotManagerClientService>(RuntimeLoggerConsts.AUTHENTICATION, $"Request encountered an error: {response.StatusCode} (error {(int)response.StatusCode})");
                                }
                                catch
                                {
                                    // If the failing body cannot be read, LastResponse keeps only
                                    // the status code.
                                    LastResponse = new RobotManagerResponse()
                                    {
                                        StatusCode = statusCode
                                    };
                                    mLogger.LogWarning<RobotManagerClientService>(RuntimeLoggerConsts.AUTHENTICATION, $"Failed to read content for: {response.StatusCode} (error {(int)response.StatusCode})");
                                }
                            }
                        }


                    }
                    catch (Exception ex)
                    {                        
                        // Result wraps task exceptions in AggregateException, so cancellation
                        // through the token is recognised by the inner exception and logged only
                        // at debug level. A client timeout also raises TaskCanceledException, a
                        // kind of OperationCanceledException, and takes this branch too.
                        var aggregateException = ex as AggregateException;
                        if (aggregateException?.InnerException is OperationCanceledException)
                        {
                            error = "Request was canceled.";                           
                            mLogger.LogDebug<RobotManagerClientService>(RuntimeLoggerConsts.AUTHENTICATION, $"{error} URL: '{url}'");                            
                        }
                        else
                        {
                            // Every other exception, such as a network error, is logged with the
                            // URL, and the caller gets only this generic text.
                            error = "Unable to get a response from the server.";
                            mLogger.LogError<RobotManagerClientService>(RuntimeLoggerConsts.AUTHENTICATION, ex, $"{error} URL: '{url}'");                            
                        }
                        return null;
                    }
                }

                // Also reached after a failing status, which returns null without setting error.
                if (resultJson == null)
                {
                    return null;
                }

                mLogger.LogDebug<RobotManagerClientService>(RuntimeLoggerConsts.AUTHENTICATION, $"AI Response: {resultJson}");

                return resultJson;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Converts HTTP status codes to NEO BPM server status codes
        /// </summary>
        /// <param name="httpStatusCode"><see cref="HttpStatusCode"/></param>
        /// <returns>NEO BPM share status code <see cref="ServerStatusCode"/></returns>
        private ServerStatusCode GetServerStatusCode(HttpStatusCode httpStatusCode)
        {
            // Casts the numeric HTTP code. A code that ServerStatusCode defines keeps its value,
            // and any other code becomes InternalServerError.
            var code = (ServerStatusCode)httpStatusCode;
            if (Enum.IsDefined(typeof(ServerStatusCode), code))
            {
                return code;
            }

            // Unknown error.. default to internal server error
            return ServerStatusCode.InternalServerError;
        }

        #endregion
    }
}
