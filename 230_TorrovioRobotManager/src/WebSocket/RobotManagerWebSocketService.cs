/*
 * Keeps an attended-automation channel open to Robot Manager. It fetches connection details with
 * the authenticated REST client and reads the operator identity from the returned JWT. It then
 * opens a WebSocket, subscribes, and receives messages in a loop until stopped. Each automation
 * request is checked and run through the activity request service, and its result is posted back
 * over REST with the JWT in a header. Start and Stop only queue InternalStart and InternalStop on
 * the task runner, so they can overlap. The volatile mStarted flag and the shared mOpenTokenSource
 * are how InternalStop ends the blocking connect, receive and reconnect loops, while the client,
 * socket, details and identity live in fields all these methods share.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RobotManager.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Robot manager web socket service
    /// </summary>
    [Service(typeof(IRobotManagerWebSocketService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class RobotManagerWebSocketService : IRobotManagerWebSocketService
    {
        /// <summary>
        /// Chosen in InternalStart by IsBasicAuthentication and appended to the trimmed server URL.
        /// </summary>
        private const string DETAILS_ENDPOINT_BASIC = "/api/robotics/v1/attended/connection";
        private const string DETAILS_ENDPOINT_SSO = "/api/roboticsSSO/v1/attended/connection";
        /// <summary>
        /// Appended to the messaging service URL after its 'wss' is rewritten to 'https', giving
        /// the REST endpoint that results are posted to.
        /// </summary>
        private const string SUBMIT_RESULT_ENDPOINT = "/v001/message";
        /// <summary>
        /// Header that carries the server's JWT on every request of the messaging-service
        /// HttpClient built in StartWebSocketConnection.
        /// </summary>
        private const string SUBMIT_RESULT_AUTH_HEADER = "c11n-auth";
        /// <summary>
        /// Key looked up in the request's RequiredResponseFields to get the id echoed back as the
        /// result's filter criterion.
        /// </summary>
        private const string RESPONSE_ID = "responseId";
        /// <summary>
        /// Keep-alive payload, compared case-insensitively against the whole received text and
        /// otherwise ignored.
        /// </summary>
        private const string ALIVE = "ALIVE";
        /// <summary>
        /// Milliseconds each receive may wait for a frame. When it expires,
        /// KeepAliveWebSocketConnection asks for a reconnect, so the server must send something,
        /// such as the ALIVE text, at least every 10 seconds.
        /// </summary>
        private const int ALIVE_TIMEOUT = 10000;
        /// <summary>
        /// Status reported when a request names no automation, or one the activity request service
        /// does not have.
        /// </summary>
        private const string AUTOMATION_NOT_FOUND = "AutomationNotFound";
        /// <summary>
        /// Proxy value from the server that, compared case-insensitively, turns proxying off for
        /// both the socket and the messaging HttpClient.
        /// </summary>
        private const string DISABLE_DEFAULT_PROXY_VALUE = "none";

        private readonly ILogger mLogger;
        private readonly ITaskRunner mTaskRunner;
        private readonly IServerConnectionService mServerConnectionService;
        private readonly IActivityRequestService mActivityRequestService;

        /// <summary>
        /// Written by InternalStop on another task while InternalStart's loops poll it. False also
        /// tells IsShutdownCancellation that an exception came from stopping.
        /// </summary>
        private volatile bool mStarted;
        /// <summary>
        /// Operator taken from the JWT payload. It is overwritten only when the payload has a
        /// non-blank value, so it keeps any earlier value across restarts of this singleton and
        /// stays null on a first start without one.
        /// </summary>
        private string mUserIdentity;
        /// <summary>
        /// Holds the authenticated client for the details request at first. Each connection attempt
        /// replaces it with the messaging-service client that SubmitAutomationResult posts with.
        /// </summary>
        private HttpClient mHttpClient;
        private ClientWebSocket mWebSocketClient;
        /// <summary>
        /// Created on each start in InternalStart. When InternalStop cancels it, its token aborts
        /// the details request, connect, subscribe, receives and result posts.
        /// </summary>
        private CancellationTokenSource mOpenTokenSource;
        /// <summary>
        /// Server answer parsed in InternalStart. The connection loop and SubmitAutomationResult
        /// read the URL, JWT and proxy from it.
        /// </summary>
        private ConnectionDetails mConnectionDetails;


        /// <summary>
        /// Constructor for Robot manager web socket service
        /// </summary>
        public RobotManagerWebSocketService(ILogger logger, ITaskRunner taskRunner, IServerConnectionService serverConnectionService, IActivityRequestService activityRequestService)
        {
            mLogger = logger;
            mTaskRunner = taskRunner;
            mServerConnectionService = serverConnectionService;
            mActivityRequestService = activityRequestService;
        }

        /// <summary>
        /// Flag indicating if robot manager web socket service is started.
        /// </summary>
        public bool IsStarted => mStarted;

        /// <summary>
        /// Method to Start robot manager web socket service.
        /// </summary>
        public void Start(IServiceProvider runtimeContainer)
        {
            if (runtimeContainer == null)
            {
                throw new ArgumentNullException(nameof(runtimeContainer));
            }

            // Initialized before the background start is queued, so ActivityExists and
            // StartActivity are usable once requests arrive.
            mActivityRequestService.Initialize(runtimeContainer);

            // Runs on the task runner because InternalStart blocks for as long as the connection
            // lives.
            mTaskRunner.Run(InternalStart);
        }

        /// <summary>
        /// Method to stop robot manager web socket service.
        /// </summary>
        public void Stop()
        {
            // Also queued, so it can run while InternalStart is still blocked in its loops and end
            // them through mStarted and the cancellation token.
            mTaskRunner.Run(InternalStop);
        }

        [ExcludeFromCodeCoverage]
        private void InternalStart()
        {
            // Without a server connection there is no authenticated client or server URL, so the
            // start is dropped and mStarted stays false.
            if (!mServerConnectionService.IsConnected)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Runtime is not connected to Robot Manager, cannot start WebSocket connection.");
                return;
            }

            // A second start while one is running returns here. The flag is set before any network
            // work so that InternalStop can see a start in progress.
            if (mStarted)
            {
                return;
            }
            mStarted = true;
            mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Starting Robot Manager WebSocket service.");

            /* Get connection details from server */

            mHttpClient = mServerConnectionService.GetAuthenticatedHttpClient(out HttpClientHandler _);
            // Basic-auth and SSO servers expose the connection details at different paths. The
            // trailing slash is trimmed so that a server URL ending in '/' still gives a single
            // slash before '/api'.
            var detailsEndpoint = mServerConnectionService.IsBasicAuthentication ? DETAILS_ENDPOINT_BASIC : DETAILS_ENDPOINT_SSO;
            string detailsUrl = mServerConnectionService.ServerUrl.TrimEnd('/') + detailsEndpoint;
            mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Robot Manager connection details URL: " + detailsUrl);

            HttpResponseMessage detailsResponse;
            string detailsResponseString;

            try
            {
                // A fresh token source is made on each start. Every early return below resets
                // mStarted, so Start can be called again.
                mOpenTokenSource = new CancellationTokenSource();
                // Blocking on .Result raises failures as AggregateException. The catch handles
                // these together with cancellation by InternalStop.
                detailsResponse = mHttpClient.GetAsync(detailsUrl, mOpenTokenSource.Token).Result;
                detailsResponseString = detailsResponse.Content.ReadAsStringAsync().Result;
            }
            catch (Exception ex)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Error while getting connection details from server.");
                mStarted = false;
                return;
            }

            // The body was already read above, so a failed status can be logged with the server's
            // content.
            if (!detailsResponse.IsSuccessStatusCode)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, $"Failed to get connection details from server. Status code: {detailsResponse.StatusCode}. Content: {detailsResponseString}.");
                mStarted = false;
                return;
            }

            mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Successfully received connection details from server.");

            try
            {
                mConnectionDetails = JsonConvert.DeserializeObject<ConnectionDetails>(detailsResponseString);
            }
            catch (Exception ex)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Error while deserializing connection details JSON.");
                mStarted = false;
                return;
            }

            // DeserializeObject returns null instead of throwing for input such as an empty body,
            // so that case is checked separately.
            if (mConnectionDetails == null)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Failed to deserialize connection details JSON. " + detailsResponseString);
                mStarted = false;
                return;
            }

            // The JWT is needed for both the WebSocket URL query and the c11n-auth header.
            if (string.IsNullOrWhiteSpace(mConnectionDetails.JwtString))
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Empty JWT received from server.");
                mStarted = false;
                return;
            }

            // deserialize jwtString to extract user id from payload
            try
            {
                // A JWT is three Base64Url parts split by dots, and the second is the JSON
                // payload. A token without a dot, bad Base64 or invalid JSON goes to the catch,
                // which only logs a warning and leaves mUserIdentity as it was.
                string jwtString = mConnectionDetails.JwtString;
                string jwtStringPayload = jwtString.Split('.')[1];
                string payloadString = FromBase64UrlToUtf8(jwtStringPayload);
                JObject payload = JObject.Parse(payloadString);
                var operatorName = payload.SelectToken("operator")?.ToString();
                if (!string.IsNullOrWhiteSpace(operatorName))
                {
                    mUserIdentity = operatorName;
                }
            }
            catch (Exception ex)
            {
                // This is not fatal here. However, SubscribeMessage.SerializeMessage throws on a
                // null or empty id, so with no identity at all the subscribe step fails and the
                // connection loop ends.
                mLogger.LogWarning<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Unexpected JWT received from server. Will use operator ID from user input for messaging service subscription.");
                mLogger.LogDebug<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Invalid JWT.");
            }

            // StartWebSocketConnection blocks until its loop exits, whether from InternalStop or a
            // connect or subscribe failure. mStarted is reset afterwards so a later Start is
            // accepted.
            mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Successfully parsed messaging service URL: " + mConnectionDetails.MessagingServiceUrl);

            /* Open WebSocket connection with server and auto reconnect if needed */

            StartWebSocketConnection();

            // Stop from InternalStop().
            mStarted = false;
        }

        [ExcludeFromCodeCoverage]
        private void StartWebSocketConnection()
        {
            // Each pass builds a new socket and messaging HttpClient, connects, subscribes, and
            // then receives until KeepAliveWebSocketConnection returns. A true result while still
            // started loops again to reconnect. A failure to connect or subscribe breaks out
            // without retrying.
            while (mStarted)
            {
                string websocketUrl = mConnectionDetails.MessagingServiceUrl.TrimEnd('/') + "/ws?token=" + mConnectionDetails.JwtString;
                // Open connection
                try
                {
                    mWebSocketClient = new ClientWebSocket();
                    HttpClientHandler messagingServiceClientHandler = new HttpClientHandler();

                    // With no proxy value, the socket and handler keep their defaults. An absolute
                    // URI is used for both, with the process's default credentials. Any other text
                    // is logged and ignored.
                    if (!string.IsNullOrWhiteSpace(mConnectionDetails.MessagingServiceProxy))
                    {
                        mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME,
                            "Websocket proxy value received: '" + mConnectionDetails.MessagingServiceProxy + "'");
                        if (DISABLE_DEFAULT_PROXY_VALUE.Equals(mConnectionDetails.MessagingServiceProxy,
                            StringComparison.OrdinalIgnoreCase))
                        {
                            // A null socket proxy, together with UseProxy false on the handler,
                            // makes both connect directly instead of through the system proxy.
                            mWebSocketClient.Options.Proxy = null; // Disables default proxy
                            messagingServiceClientHandler.UseProxy = false;
                            messagingServiceClientHandler.Proxy = null;
                            mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME,
                                "Websocket will not use default proxy.");
                        }
                        else if (Uri.IsWellFormedUriString(mConnectionDetails.MessagingServiceProxy, UriKind.Absolute))
                        {
                            // websocket config
                            mWebSocketClient.Options.Proxy = new System.Net.WebProxy(new Uri(mConnectionDetails.MessagingServiceProxy))
                            {
                                UseDefaultCredentials = true
                            };
                            // http httpclient messaging service client
                            messagingServiceClientHandler.UseProxy = true;
                            messagingServiceClientHandler.Proxy = new System.Net.WebProxy(new Uri(mConnectionDetails.MessagingServiceProxy))
                            {
                                UseDefaultCredentials = true
                            };
                        }
                        else
                        {
                            mLogger.LogWarning<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME,
                                "Websocket proxy value is invalid. Will try connecting without using this proxy.");
                        }
                    }

                    // SubmitAutomationResult uses this client, not the authenticated one from
                    // InternalStart. It accepts JSON and sends the JWT in the c11n-auth header on
                    // every request.
                    mHttpClient = new HttpClient(messagingServiceClientHandler);
                    mHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // special message needs c11n-auth
                    mHttpClient.DefaultRequestHeaders.Add(SUBMIT_RESULT_AUTH_HEADER, mConnectionDetails.JwtString);

                    // The connect uses mOpenTokenSource, so InternalStop can abort an attempt that
                    // hangs. IsShutdownCancellation then sorts out the resulting exception.
                    mWebSocketClient.ConnectAsync(new Uri(websocketUrl), mOpenTokenSource.Token).Wait();
                    mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Successfully opened WebSocket connection.");
                }
                catch (Exception ex)
                {
                    // Cancellation or disposal after mStarted went false is an expected stop and
                    // is logged as information; anything else is an error. Both end the loop.
                    if (IsShutdownCancellation(ex))
                    {
                        mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "WebSocket connection attempt canceled because the service is stopping.");
                        break;
                    }
                    mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Failed to open WebSocket connection.");
                    break;
                }

                // Subscribe Server messages
                try
                {
                    // The subscribe frame is the first message sent after connecting. It asks for
                    // server traffic filtered by this operator id.
                    string subscribeMessage = SubscribeMessage.SerializeMessage(mUserIdentity);
                    byte[] subscribeMessageSendBuffer = Encoding.UTF8.GetBytes(subscribeMessage);
                    ArraySegment<byte> subscribeMessageSend = new ArraySegment<byte>(subscribeMessageSendBuffer);
                    mWebSocketClient.SendAsync(subscribeMessageSend, WebSocketMessageType.Text, true, mOpenTokenSource.Token).Wait();

                    mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Successfully sent Subscribe message via WebSocket connection.");
                }
                catch (Exception ex)
                {
                    if (IsShutdownCancellation(ex))
                    {
                        mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Subscribe message canceled because the service is stopping.");
                        break;
                    }
                    mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Failed to send Subscribe message via WebSocket connection.");
                    break;
                }

                // Continue to receive & process server messages

                mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Start listening for server message via WebSocket connection.");

                // True means the socket timed out, failed or was closed by the server while the
                // service is still running.
                bool shouldReconnect = KeepAliveWebSocketConnection();

                // A stop during receiving, or a receive that ends without asking to reconnect,
                // returns here. InternalStart then clears mStarted.
                if (!mStarted || !shouldReconnect)
                {
                    return;
                }

                // Closing is only valid when the socket is Open or CloseReceived. After an abort
                // or a finished close, the next pass simply replaces the socket.
                if (!IsWebSocketClosable())
                {
                    mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME,
                        $"Skipping WebSocket close before reconnect; connection is already '{mWebSocketClient.State}'.");
                    continue;
                }

                // Close connection first
                try
                {
                    // Uses CancellationToken.None so the shared token cannot abort the close. A
                    // failure is logged and the reconnect still goes ahead.
                    mWebSocketClient.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Close Connection Before Reconnect", CancellationToken.None).Wait();
                    mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Successfully closed existing WebSocket connection before reconnecting.");
                }
                catch (Exception ex)
                {
                    mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Failed to close WebSocket connection before auto reconnect. Will still reconnect.");
                }
            }
        }

        /// <summary>
        /// Receives and processes server messages. Returns true when the connection should be reopened.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private bool KeepAliveWebSocketConnection()
        {
            // Frames are read 1024 bytes at a time into this segment and copied into
            // responseBuffer until the message ends. A 2500-byte message, for example, takes reads
            // of 1024, 1024 and 452 bytes.
            ArraySegment<byte> responseReceive = new ArraySegment<byte>(new byte[1024]);
            List<byte> responseBuffer = new List<byte>();

            // Each pass handles one complete message. ALIVE and blank messages restart the pass,
            // while real ones go to ProcessServerMessage after the try. That processing runs on
            // this same thread, so no receive is pending while an automation runs and the next
            // timeout starts only after it returns.
            while (mStarted && !mOpenTokenSource.IsCancellationRequested)
            {

                // Linked to mOpenTokenSource, so either the per-receive timeout or a stop cancels
                // the receive. The catch tells the two apart by which source is cancelled.
                CancellationTokenSource timeoutTokenSource = CancellationTokenSource.CreateLinkedTokenSource(mOpenTokenSource.Token);

                string serverMessageString;
                try
                {
                    WebSocketReceiveResult receiveResult;
                    do
                    {
                        // The timer restarts before every fragment, so each frame, not the whole
                        // message, must arrive within ALIVE_TIMEOUT.
                        timeoutTokenSource.CancelAfter(ALIVE_TIMEOUT);

                        receiveResult = mWebSocketClient.ReceiveAsync(responseReceive, timeoutTokenSource.Token).Result;

                        for (int i = 0; i < receiveResult.Count; ++i)
                        {
                            responseBuffer.Add(responseReceive.Array[i]);
                        }

                    } while (mStarted && (!receiveResult.EndOfMessage && receiveResult.MessageType != WebSocketMessageType.Close));

                    // A Close frame from the server asks for a reconnect only while the service is
                    // still running.
                    if (receiveResult.MessageType == WebSocketMessageType.Close)
                    {
                        mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "WebSocket Close message received from server.");
                        return mStarted;
                    }

                    // The fragment loop also exits when the service stops mid-message, and the
                    // partial text is dropped here.
                    if (!mStarted)
                    {
                        return false;
                    }

                    // Fragments are decoded together because a UTF-8 character may be split across
                    // two reads.
                    serverMessageString = Encoding.UTF8.GetString(responseBuffer.ToArray(), 0, responseBuffer.Count);

                    // A continue inside the try still runs the finally block, so the buffers and
                    // the timeout source are reset for the next pass.
                    if (string.IsNullOrWhiteSpace(serverMessageString))
                    {
                        continue;
                    }
                    
                    if (string.Compare(ALIVE, serverMessageString, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // No operation when alive datagram is received
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // Blocking on .Result wraps failures in AggregateException, and the first
                    // inner exception decides what happens.
                    Exception innerEx = UnwrapAggregateException(ex);

                    if (innerEx is OperationCanceledException)
                    {
                        // Only a fired timeout with no stop requested means the server went quiet.
                        // A cancelled mOpenTokenSource means InternalStop is closing, and no
                        // reconnect is wanted.
                        if (timeoutTokenSource.IsCancellationRequested && !mOpenTokenSource.IsCancellationRequested)
                        {
                            mLogger.LogWarning<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, $"WebSocket connection {ALIVE} message timed out in {ALIVE_TIMEOUT} milliseconds. Will auto reconnect.");
                            return true;
                        }
                        else
                        {
                            // No more error logging if the error was caused by closing of the connection.
                            return false;
                        }
                    }

                    // Socket errors and any other failure both ask for a reconnect and differ only
                    // in log level.
                    if (innerEx is WebSocketException standardWebSocketException)
                    {
                        mLogger.LogWarning<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, $"WebSocket server reconnection required. Will auto reconnect. Code: '{standardWebSocketException.WebSocketErrorCode}'");
                        return true;
                    }
                    else
                    {
                        mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, innerEx, "Failed to process server message. Will auto reconnect.");
                        return true;
                    }
                }
                finally
                {
                    // Runs on every exit from the try, including continue and return, so each pass
                    // starts with an empty buffer and a fresh linked token source.
                    timeoutTokenSource.Dispose();
                    Array.Clear(responseReceive.Array, 0, responseReceive.Array.Length);
                    responseBuffer.Clear();
                }

                // Validate the structure of server message sent from server
                ProcessServerMessage(serverMessageString);
            }

            // Reached when the service stops or the token is cancelled between messages.
            return false;
        }

        /// <summary>
        /// Turns one received JSON text into at most one result submission. Messages with no
        /// message body are only logged, and requests without a known automation name get
        /// AutomationNotFound. The rest are run and answered with the activity's status. Any
        /// exception, including malformed JSON, is logged and swallowed so the receive loop keeps
        /// going.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void ProcessServerMessage(string serverMessageString)
        {
            try
            {
                ServerMessage serverMessage = JsonConvert.DeserializeObject<ServerMessage>(serverMessageString);

                // Messages that deserialize but have no 'message' object, such as server notices,
                // need no answer.
                if (serverMessage?.Message == null)
                {
                    mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Informational server message received.");
                    mLogger.LogDebug<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Message: " + serverMessageString);
                    return;
                }
                mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Automation request received. Automation name: " + serverMessage.Message.AutomationName);

                if (string.IsNullOrWhiteSpace(serverMessage.Message.AutomationName))
                {
                    mLogger.LogWarning<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Automation request does not contain automation name.");
                    SubmitAutomationResult(serverMessage, null, AUTOMATION_NOT_FOUND, null, null);
                    return;
                }

                // Checked before starting, so an unknown name gets an AutomationNotFound reply
                // instead of an exception.
                if (!mActivityRequestService.ActivityExists(serverMessage.Message.AutomationName))
                {
                    mLogger.LogWarning<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Requested automation '" + serverMessage.Message.AutomationName + "' is not found.");
                    // Send error back to server
                    SubmitAutomationResult(serverMessage, null, AUTOMATION_NOT_FOUND, null, null);
                    return;
                }

                // Map automation properties to dictionary
                Dictionary<string, object> mappedProperties = new Dictionary<string, object>();

                // Kick off activity 
                mActivityRequestService.StartActivity(serverMessage.Message.AutomationName, serverMessage.Message.AutomationData ?? new Dictionary<string, object>(), out mappedProperties, out string status, out string automationCode, out string automationMessage);

                // StartActivity returns through out parameters, so the automation has finished
                // here. It gets the request data, or an empty dictionary when none was sent, and
                // its modified fields, status, code and message are submitted together.
                SubmitAutomationResult(serverMessage, mappedProperties, status, automationCode, automationMessage);

            }
            catch (Exception ex)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Error while processing server message.");
                mLogger.LogDebug<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Message: " + serverMessageString);
            }
        }

        [ExcludeFromCodeCoverage]
        private void SubmitAutomationResult(ServerMessage serverMessage, Dictionary<string, object> modifiedFields, string status, string code, string message)
        {
            /* Prepare server endpoint and result message */

            string postUrl = mConnectionDetails.MessagingServiceUrl.Replace("wss", "https").TrimEnd('/') + SUBMIT_RESULT_ENDPOINT;
            mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, $"Submitting automation result for '{serverMessage.Message.AutomationName}'. Automation Status: '{status}', Code: '{code}', Message: '{message}'.");

            string resultMessageString;
            try
            {
                AutomationResult automationResult = new AutomationResult()
                {
                    Status = status ?? string.Empty,
                    Code = code ?? string.Empty,
                    Message = message ?? string.Empty,
                    RequiredResponseFields = serverMessage.Message.RequiredResponseFields,
                    ModifiedFields = modifiedFields ?? new Dictionary<string, object>()
                };

                // If RequiredResponseFields is missing, this throws and the catch below logs it
                // without posting. A missing or blank responseId only logs a warning, and the
                // result is still sent with that id.
                string responseId = serverMessage.Message.RequiredResponseFields.ContainsKey(RESPONSE_ID) ? serverMessage.Message.RequiredResponseFields[RESPONSE_ID].ToString() : null;
                if (string.IsNullOrWhiteSpace(responseId))
                {
                    mLogger.LogWarning<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "responseId value is empty for submitting Automation result for '" + serverMessage.Message.AutomationName + "'.");
                }

                resultMessageString = AutomationResultMessage.SerializeMessage(responseId, automationResult);
            }
            catch (Exception ex)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Error while preparing Automation result json string.");
                return;
            }

            /* Post result message via REST API */

            try
            {
                StringContent content = new StringContent(resultMessageString, Encoding.UTF8, "application/json");
                // The post shares mOpenTokenSource, so stopping aborts a submission in flight.
                // Failures are logged and never retried.
                HttpResponseMessage postResponse = mHttpClient.PostAsync(postUrl, content, mOpenTokenSource.Token).Result;
                if (postResponse.IsSuccessStatusCode)
                {
                    mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, $"Successfully submitted Automation result for '{serverMessage.Message.AutomationName}'. Automation Status: '{status}', Code: '{code}', Message: '{message}'.");
                }
                else
                {
                    string postResponseString = postResponse.Content.ReadAsStringAsync().Result;
                    mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, $"Failed to submit Automation result for '{serverMessage.Message.AutomationName}'. Server Response Code: {postResponse.StatusCode}, Message: {postResponseString}.");
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Error while submitting Automation result for '" + serverMessage.Message.AutomationName + "'.");
            }
        }

        /// <summary>
        /// Called from InternalStop before the token is cancelled. It sends Unsubscribe only while
        /// the socket is Open, then closes the output side if the state still allows it. Both sends
        /// use CancellationToken.None so the shutdown cannot cut them short. A missing identity
        /// makes UnsubscribeMessage throw, which is logged, and the close is still attempted.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void CloseWebSocketConnection()
        {
            if (mWebSocketClient == null)
            {
                return;
            }

            if (mWebSocketClient.State == WebSocketState.Open)
            {
                // Send Unsubscribe
                try
                {
                    string unsubscribeMessage = UnsubscribeMessage.SerializeMessage(mUserIdentity);
                    byte[] unsubscribeMessageSendBuffer = Encoding.UTF8.GetBytes(unsubscribeMessage);
                    ArraySegment<byte> unsubscribeMessageSend = new ArraySegment<byte>(unsubscribeMessageSendBuffer);
                    mWebSocketClient.SendAsync(unsubscribeMessageSend, WebSocketMessageType.Text, true, CancellationToken.None).Wait();

                    mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Successfully sent Unsubscribe message via WebSocket.");
                }
                catch (Exception ex)
                {
                    mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Error while sending Unsubscribe message via WebSocket. Will try to close connection.");
                }
            }

            // A CloseReceived socket can still be closed here even though Unsubscribe was skipped.
            if (!IsWebSocketClosable())
            {
                mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME,
                    $"Skipping WebSocket close; connection may already be closed. Current state: '{mWebSocketClient.State}'.");
                return;
            }

            // Close connection
            try
            {
                mWebSocketClient.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "Close Connection", CancellationToken.None).Wait();
                mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Successfully closed WebSocket connection.");
            }
            catch (Exception ex)
            {
                mLogger.LogError<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, ex, "Error while closing WebSocket connection.");
            }
        }

        /// <summary>
        /// The order matters. Clearing mStarted first stops the loops from reconnecting and lets
        /// IsShutdownCancellation treat the resulting exceptions as a normal stop. The socket is
        /// then closed politely, and only afterwards is the token cancelled to break any blocking
        /// call left in InternalStart. Finally the token source, HttpClient and socket are
        /// disposed.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void InternalStop()
        {
            // Stop if status flag is false
            if (!mStarted)
            {
                return;
            }

            // WebSocket connection will not be re-opened until restarted
            mStarted = false;

            // Send unsubscribe message if websocket connection has been established
            CloseWebSocketConnection();

            // If web socket connection routine is not completed, cancel all tasks
            mOpenTokenSource?.Cancel();

            // Disposal can make calls still running in InternalStart throw
            // ObjectDisposedException, which IsShutdownCancellation also treats as a stop.
            mOpenTokenSource?.Dispose();
            mHttpClient?.Dispose();
            mWebSocketClient?.Dispose();

            mLogger.LogInformation<RobotManagerWebSocketService>(RuntimeLoggerConsts.RUNTIME, "Stopping Robot Manager WebSocket service.");
        }

        /// <summary>
        /// True only for cancellation or disposal while mStarted is false; the same exception while
        /// running counts as a real failure.
        /// </summary>
        private bool IsShutdownCancellation(Exception ex)
        {
            Exception innerEx = UnwrapAggregateException(ex);
            return (innerEx is OperationCanceledException || innerEx is ObjectDisposedException)
                && !mStarted;
        }

        /// <summary>
        /// Returns the first inner exception of an AggregateException, or the exception itself
        /// otherwise. Deeper nesting is not unwrapped.
        /// </summary>
        private Exception UnwrapAggregateException(Exception ex)
        {
            if (ex is AggregateException aggregateException && aggregateException.InnerException != null)
            {
                return aggregateException.InnerException;
            }

            return ex;
        }

        /// <summary>
        /// Open and CloseReceived are the states in which CloseOutputAsync may still send a close
        /// frame.
        /// </summary>
        private bool IsWebSocketClosable()
        {
            return mWebSocketClient.State == WebSocketState.Open || mWebSocketClient.State == WebSocketState.CloseReceived;
        }

        /// <summary>
        /// Decodes a Base64Url string (such as a JWT payload) into UTF-8 text
        /// </summary>
        protected internal string FromBase64UrlToUtf8(string base64Url)
        {
            // Base64Url drops padding, so the length is padded up to a multiple of four: 10
            // characters get '==' to reach 12, and 11 get '='. A remainder of 1 gets '===' and
            // makes Convert.FromBase64String throw. Then '-' and '_' are mapped back to '+' and
            // '/' before standard decoding.
            var paddedBase64Url = base64Url.Length % 4 == 0
                  ? base64Url
                  : base64Url + "====".Substring(base64Url.Length % 4);
            var base64 = paddedBase64Url.Replace("_", "/").Replace("-", "+");
            var base64EncodedBytes = System.Convert.FromBase64String(base64);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
