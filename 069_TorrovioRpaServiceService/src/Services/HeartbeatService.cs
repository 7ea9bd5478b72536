/*
 * Keeps the RPA service in contact with the Robot Manager server. Start first validates the
 * operator configuration, authenticates and loads the heartbeat interval from the profile
 * endpoint. A background loop then posts the running state of every registered robot and acts on
 * the start, kill and profile commands returned in each response. Start commands are answered with
 * a delivery status post, kill commands end the runtime and log off its session, and a profile
 * command reloads the interval, which takes effect at once or at the server's load time. The loop,
 * command handlers and delayed update share mSessionManager, mUseRdp, mClient and
 * HeartbeatInterval, so Start must finish before the loop runs, and Stop ends the loop only after
 * the current cycle and its sleep.
 */
using Torrovio.Authentication;
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Services;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Service.Client;
using Torrovio.Shared;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Torrovio.RpaService.Service.Services
{
    using SessionManager = Torrovio.RpaService.Common.SessionManager; // the namespace Torrovio.RpaService.SessionManager would hide the class

    /// <summary>
    /// Service to send Heartbeat.
    /// </summary>
    public class HeartbeatService : IHeartbeatService
    {
        // Constants
        private const int DEFAULT_HEARTBEAT_INTERVAL_MILLISECONDS = 30000;
        /// <summary>
        /// Passed to RuntimeHelper.ShutdownRuntime as the wait allowed for a runtime to shut down
        /// on a kill command.
        /// </summary>
        private const int KILL_COMMAND_SEC_TO_WAIT = 30;
        /// <summary>
        /// HTTP 207 Multi-Status; SendHeartbeat logs it as an operator mismatch and returns no
        /// commands for that cycle.
        /// </summary>
        private const int HTTP_STATUS_MULTI_STATUS = 207;

        // Private variables
        private volatile bool mRunning;
        /// <summary>
        /// True when more than one robot is configured; it selects the per-robot RDP session path
        /// over the single-user session path in the start, kill and running checks.
        /// </summary>
        private bool mUseRdp;

        /// <summary>
        /// Created in Start with the same multi-robot flag as mUseRdp; queried by operator ID for
        /// session IDs, logins and logoffs.
        /// </summary>
        private SessionManager mSessionManager;
        /// <summary>
        /// Times only command processing in each cycle so that time can be subtracted from the
        /// sleep; the heartbeat post itself is not counted.
        /// </summary>
        private Stopwatch mCommandProcWatch;
        /// <summary>
        /// Latest interval from the server in milliseconds, which may not be in effect yet;
        /// HeartbeatInterval holds the value the loop actually uses.
        /// </summary>
        private int mHeartbeatInterval;
        /// <summary>
        /// Milliseconds left until the server's load time, read by UpdateProfileResponse when it
        /// starts its delay.
        /// </summary>
        private double mDelayProfileUpdate;
        /// <summary>
        /// Taken from the service container in Start and disposed when the heartbeat loop exits.
        /// </summary>
        private NetworkClient mClient;
        private readonly IAuthenticationOptionsService mAuthOptionsService;
        private readonly IRobotMapperService mRobotMapperService;
        private readonly IRegistrationService mRegistrationService;
        private readonly IAuthenticationConfigurationService mAuthConfigService;

        /// <summary>
        /// Interval the loop sleeps on, in milliseconds; it starts at the 30-second default and
        /// changes on a profile load or when a delayed update fires.
        /// </summary>
        private int HeartbeatInterval { get; set; } = DEFAULT_HEARTBEAT_INTERVAL_MILLISECONDS;
        /// <summary>
        /// Initializes a new instance of the <see cref="HeartbeatService" /> class.
        /// </summary>
        public HeartbeatService(
            IAuthenticationOptionsService authOptionsService,
            IRobotMapperService robotMapperService,
            IRegistrationService registrationService,
            IAuthenticationConfigurationService authConfigService)
        {
            mAuthOptionsService = authOptionsService;
            mRobotMapperService = robotMapperService;
            mRegistrationService = registrationService;
            mAuthConfigService = authConfigService;
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        public async Task<bool> Start()
        {
            // Registration must have stored a request before Start: the config check uses it, and
            // SendHeartbeat later enumerates its robots.
            if (!mAuthConfigService.ValidateRpaServiceOperatorConfig(mRegistrationService.RegistrationRequest, out string errorMessage))
            {
                Loggers.Error($"Cannot start heartbeat. {errorMessage}");
                return false;
            }

            // A null result means authentication failed, so no heartbeat is started.
            AuthenticationOptions authOptions = await mAuthOptionsService.GetAuthenticationTokenAsync(AppSettings.AuthenticationType, OperatorType.RpaService);
            if (authOptions == null)
            {
                Loggers.Error("Cannot start heartbeat. Failed to authenticate.");
                return false;
            }

            // mClient must be set before GetHeartbeatInterval, which sends the profile request
            // through it.
            mClient = RpaServiceProgram.ServiceContainer.GetInstance<NetworkClient>();
            // The result is discarded: on failure the interval falls back to the default and Start
            // still returns true.
            _ = await GetHeartbeatInterval();

            mSessionManager = new SessionManager(AppSettings.MaxRobots > 1);
            mCommandProcWatch = new Stopwatch();
            mRunning = true;
            // A background thread does not keep the process alive when the process exits.
            Thread heartbeatThread = new Thread(async () => await HeartbeatProc()) {IsBackground = true, Name = "Torrovio RPA Service Heartbeat"};
            heartbeatThread.Start();

            return true;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void Stop()
        {
            mRunning = false;
        }

        /// <summary>
        /// Sends heartbeat request.
        /// </summary>
        private async Task HeartbeatProc()
        {
            // Must be set before the first SendHeartbeat, whose IsRobotRunning calls branch on it.
            mUseRdp = AppSettings.MaxRobots > 1;
            while (mRunning)
            {
                Loggers.Info("Sending heartbeat.");

                try
                {
                    HeartbeatResponse response;
                    response = await SendHeartbeat();
                    Loggers.Info("Successfully sent heartbeat.");

                    // Reset every cycle, so a cycle with no response leaves zero elapsed and the
                    // full interval is slept.
                    mCommandProcWatch.Reset();

                    if (response != null)
                    {
                        mCommandProcWatch.Start();
                        await ProcessCommands(response);
                        mCommandProcWatch.Stop();
                    }
                }
                catch (Exception e)
                {
                    Loggers.Error("Error sending Heartbeat.", e);
                }

                // Subtracts command time so cycles start roughly one interval apart: with a 30000
                // ms interval and commands taking 4500 ms, the loop sleeps 25500 ms; if commands
                // take 31000 ms, waitTime is negative and the next heartbeat goes out at once.
                int waitTime = HeartbeatInterval - (int)mCommandProcWatch.ElapsedMilliseconds;
                if (waitTime > 0)
                {
                    Thread.Sleep(waitTime);
                }
            }

            // Reached only after Stop clears mRunning and the last sleep of the loop ends.
            mClient.Dispose();
        }

        /// <summary>
        /// Sends a heartbeat to Torrovio server.
        /// </summary>
        /// <returns> <see cref="HeartbeatResponse"/></returns>
        private async Task<HeartbeatResponse> SendHeartbeat()
        {
            // Stays null on any non-200 status and on any exception, so a failed heartbeat reaches
            // HeartbeatProc as a null response rather than an exception.
            HeartbeatResponse responseContent = null;
            try
            {
            // Create heartbeat request object
            HeartbeatRequest request = new HeartbeatRequest
            {
                AssociatedRobotsRequestList = new System.Collections.Generic.List<AssociatedRobotRequest>()
            };

            // Add details of associated robots
            foreach (AssociatedRobot robot in mRegistrationService.RegistrationRequest.AssociatedRobots)
            {
                // If "IsRobotRunning" is true, the value is "True" else "False"
                AssociatedRobotRequest associatedRobot = new AssociatedRobotRequest
                {
                    RobotId = robot.RobotId,
                    IsRuntimeReady = IsRobotRunning(robot.RobotId).ToString()
                };

                request.AssociatedRobotsRequestList.Add(associatedRobot);
            }

            Loggers.Info($"Heartbeat request robot count '{request.AssociatedRobotsRequestList.Count}'.");

            // Get the endpoint for heartbeat from cache
            if (!Endpoints.Cache.TryGetValue("heartbeat", out Endpoint heartbeatEndpoint))
            {
                // Thrown inside this method's own try, so a missing endpoint is logged here and
                // yields null instead of reaching HeartbeatProc.
                throw new ApplicationException("Endpoint for 'heartbeat' is not available in endpoints cache.");
            }

            // The serviceoperator query type is appended here, as for the profile and register
            // calls, but not for command status posts.
            string endpoint = heartbeatEndpoint.UrlEndpoint + "?type=serviceoperator";
            string url = NetworkClient.UrlCombine(AppSettings.RobotManagerBaseUrl, endpoint);

            // Send the POST request
            HttpResponseMessage response = await mClient.PostAsync(url, request);

            // Get response content
            string responseData = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == HttpStatusCode.OK)
            {
                    // Only a 200 response is parsed; its robot and command lists drive
                    // ProcessCommands.
                    responseContent = Newtonsoft.Json.JsonConvert.DeserializeObject<HeartbeatResponse>(responseData);
                }
                else if ((int)response.StatusCode == HTTP_STATUS_MULTI_STATUS)
                {
                    // Logged as information rather than an error, and the method still returns
                    // null, so no commands run this cycle.
                    Loggers.Info($"Robot operators mismatch received from server, status code: '{response.StatusCode}', message: '{responseData}'.");
            }
            else
            {
                Loggers.Error($"Sending heartbeat failed, status code: '{response.StatusCode}', message: '{responseData}'.");
            }

            return responseContent;
            }
            catch (Exception ex)
            {
                Loggers.Error("Error sending heartbeat.", ex);
                return responseContent;
            }
        }

        /// <summary>
        /// Gets the heartbeat interval.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> GetHeartbeatInterval()
        {
            // Returns true only when the profile was read; a missing endpoint, a non-200 status or
            // an empty body all reset the interval to the default and return false.
            try
            {
                // Get the endpoint for profile from cache
                if (!Endpoints.Cache.TryGetValue("profile", out Endpoint profileEndpoint))
                {
                    throw new ApplicationException("Endpoint for 'profile' is not available in endpoints cache.");
                }

                string endpoint = profileEndpoint.UrlEndpoint + "?type=serviceoperator";
                string url = NetworkClient.UrlCombine(AppSettings.RobotManagerBaseUrl, endpoint);

                HttpResponseMessage response = await mClient.GetAsync(url);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception($"Unexpected server response status code: '{response.StatusCode}({(int)response.StatusCode})'. Message: '{response.Content.ReadAsStreamAsync().Result}'.");
                }

                RpaProfileResponse responseContent = await response.Content.ReadAsAsync<RpaProfileResponse>();
                if (responseContent == null)
                {
                    throw new ArgumentNullException(nameof(RpaProfileResponse), "Server response does not contain RPA Service heartbeat interval.");
                }

                // The server sends seconds, so for example 60 becomes 60000 ms.
                mHeartbeatInterval = responseContent.HeartbeatInterval * 1000;

                // An unparseable load time applies the new interval at once.
                if (!DateTime.TryParse(responseContent.LoadTime, out DateTime profileLoadTime))
                {
                    // The notice is skipped on servers already flagged as lacking endpoint
                    // retrieval.
                    if (!AppSettings.NoSupportForEndpointsAvailable)
                    {
                        Loggers.Info("Load time received in incorrect format. Profile values will be updated immediately.");
                    }
                    HeartbeatInterval = mHeartbeatInterval;
                }
                else
                {
                    Loggers.Info($"Heartbeat received {responseContent.HeartbeatInterval} seconds will be applied at: {profileLoadTime.ToLocalTime()}");
                    if (DateTime.UtcNow > profileLoadTime)
                    {
                        Loggers.Info("Current time is already past the load time. Profile values will be updated immediately.");
                        HeartbeatInterval = mHeartbeatInterval;
                    }
                    else
                    {
                        // Delay until the load time; a load time 90 seconds ahead gives about
                        // 90000 ms, after which UpdateProfileResponse applies the stored interval.
                        mDelayProfileUpdate = (profileLoadTime - DateTime.UtcNow).TotalMilliseconds;
                        Loggers.Info($"Waiting time for applying profile changes: {(profileLoadTime - DateTime.UtcNow).Minutes} minutes.");
                        // Not awaited, so the profile load returns now and the current interval
                        // stays in effect until the delay ends.
                        _ = UpdateProfileResponse(mHeartbeatInterval);
                    }
                }

                Loggers.Info($"Heartbeat interval received: '{responseContent.HeartbeatInterval}' seconds.");

                return true;
            }
            catch (Exception e)
            {
                Loggers.Error($"Failed to retrieve RPA Service heartbeat interval from server, will use default value '{DEFAULT_HEARTBEAT_INTERVAL_MILLISECONDS}' milliseconds.", e);
                // Overrides any interval in effect, including one applied by an earlier successful
                // profile load.
                HeartbeatInterval = DEFAULT_HEARTBEAT_INTERVAL_MILLISECONDS;
                return false;
            }
        }

        /// <summary>
        /// Waits the computed delay, then makes the passed interval active; the value is captured
        /// at call time, so a later change to mHeartbeatInterval does not alter what this call
        /// applies.
        /// </summary>
        private async Task UpdateProfileResponse(int heartbeatInterval)
        {
            // Convert.ToInt32 rounds the fractional milliseconds to a whole number.
            await Task.Delay(Convert.ToInt32(mDelayProfileUpdate));
            Loggers.Info("Wait complete. Updating profile values now...");
            HeartbeatInterval = heartbeatInterval;
        }

        /// <summary>
        /// Send Robot command status.
        /// </summary>
        /// <param name="operatorId"></param>
        /// <param name="command"></param>
        /// <param name="deliveryStatus"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private async Task SendCommandStatus(string operatorId, string command, string deliveryStatus, string error)
        {
            // The operator ID is sent in the RobotId field, and only the response status code is
            // logged, with no retry on failure.
            CommandStatusRequest request = new CommandStatusRequest
            {
                RobotId = operatorId,
                Command = command,
                Status = deliveryStatus,
                Error = error
            };

            // Get the endpoint for commandStatus from cache
            if (!Endpoints.Cache.TryGetValue("commandStatus", out Endpoint commandStatusEndpoint))
            {
                // Not caught here: the exception leaves ProcessCommands, skipping the rest of that
                // response, and is logged by HeartbeatProc.
                throw new ApplicationException("Endpoint for 'commandStatus' is not available in endpoints cache.");
            }

            // A null UrlEndpoint becomes empty, so the post then goes to the base URL alone.
            string endpoint = commandStatusEndpoint.UrlEndpoint ?? "";
            string url = NetworkClient.UrlCombine(AppSettings.RobotManagerBaseUrl, endpoint);

            Loggers.Info($"Sending command status to server. Operator ID: '{operatorId}', command: '{command}', status: '{deliveryStatus}'.");
            HttpResponseMessage response = await mClient.PostAsync(url, request);
            Loggers.Info($"Response received for command status from server. Server response code: '{response.StatusCode}'. Operator ID: '{operatorId}', command: '{command}', status: '{deliveryStatus}'.");
        }

        /// <summary>
        /// Process robot commands.
        /// </summary>
        /// <param name="response">Heartbeat response from server.</param>
        /// <returns></returns>
        private async Task ProcessCommands(HeartbeatResponse response)
        {
            // Robot commands run in list order, each awaited before the next; an absent or empty
            // list moves straight to the service-level commands.
            if (response.RobotResponseList != null && response.RobotResponseList.Count > 0)
            {
                foreach (AssociatedRobotResponse robot in response.RobotResponseList)
                {
                    // Matching ignores case, and the status is reported with the lowered command,
                    // so "Start" is sent back as "start".
                    switch (robot.Command.ToLowerInvariant())
                    {
                        case "start":
                            bool started = ProcessStartCommand(robot.Workgroup, robot.RobotId, out string errorMessage);
                            // An already running robot counts as delivered, and its message is
                            // still sent as the error text.
                            await SendCommandStatus(robot.RobotId, robot.Command.ToLowerInvariant(), started ? "delivered" : "NotDelivered", errorMessage);
                            break;
                        case "kill":
                            // Kill sends no status back; its outcome is only logged.
                            ProcessKillCommand(robot.Workgroup, robot.RobotId);
                            break;
                        default:
                            break; // ignore
                    }
                }
            }

            if (response.CommandsList != null)
            {
                foreach (string command in response.CommandsList)
                {
                    // Service-level commands must match exactly; only "profile" is acted on, and
                    // it blocks this cycle until the interval reload finishes.
                    if (command == "profile")
                    {
                        Loggers.Info("Received profile command. Reloading profile for RPA service...");
                        GetHeartbeatInterval().Wait();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no runtime is found; every exception is logged and swallowed.
        /// </summary>
        private void ProcessKillCommand(string workgroup, string operatorId)
        {
            try
            {
                Loggers.Info($"Starting processing KILL command for Operator ID '{operatorId}'.");
                if (!IsRobotRunning(operatorId))
                {
                    Loggers.Debug($"Runtime is not running. Cannot process KILL command for Operator ID '{operatorId}'.");
                    return;
                }

                // In multi-robot mode the runtime in the robot's session is shut down, and the RDP
                // session is logged off even when that runtime could not be found.
                if (mUseRdp)
                {
                    Process runtimeProcess = ProcessHelper.GetRuntimeProcess(mSessionManager.GetSessionIdByOperatorId(operatorId));
                    if (runtimeProcess == null)
                    {
                        Loggers.Error($"Failed to retrieve Runtime instance for Operator ID '{operatorId}'.");
                    }
                    else
                    {
                        RuntimeHelper.ShutdownRuntime(runtimeProcess, KILL_COMMAND_SEC_TO_WAIT);
                        Loggers.Info($"Completed processing KILL command for Operator ID '{operatorId}'. Logging off windows.");
                    }

                    mSessionManager.LogoffRdp(operatorId);
                    return;
                }

                // Single-robot mode looks up credentials without a robot index only to get the
                // user ID whose session is logged off.
                if (!CredentialHelper.GetRobotCredentials(workgroup, null, out _, out _, out _, out string userId, out string errorMessage))
                {
                    Loggers.Error($"{errorMessage} Cannot log off session.");
                    return;
                }

                mSessionManager.Logoff(userId, workgroup, operatorId, useCustomShutdownTimeout: false);
            }
            catch (Exception e)
            {
                Loggers.Error($"Error processing KILL command for Operator ID '{operatorId}'. ", e);
            }
        }

        /// <summary>
        /// Returns true when the robot was started or was already running, and false when
        /// credentials, the RDP login or any other step failed, with errorMessage giving the
        /// reason.
        /// </summary>
        private bool ProcessStartCommand(string workgroup, string operatorId, out string errorMessage)
        {
            errorMessage = string.Empty;
            Loggers.Info($"Starting processing START command for Operator ID '{operatorId}'.");
            try
            {
                if (IsRobotRunning(operatorId))
                {
                    errorMessage = $"Runtime is already running for robot '{operatorId}'.";
                    Loggers.Info($"{errorMessage} Cannot process START command.");
                    return true;
                }

                if (mUseRdp)
                {
                    // Throws for an operator ID that registration never mapped; the catch below
                    // turns that into a false result carrying the exception message.
                    int robotIndex = mRobotMapperService.GetRobotIndexByOperatorId(operatorId);

                    // Get robot user credential from secure store
                    if (!CredentialHelper.GetRobotCredentials(workgroup, robotIndex.ToString(), out string workgroupName, out string userDomain, out SecureString secureToken, out string userId, out errorMessage))
                    {
                        Loggers.Error($"{operatorId} - {errorMessage}");
                        return false;
                    }

                    // On failure, errorMessage is whatever LoginRdp set, and nothing more is
                    // logged here.
                    if (!mSessionManager.LoginRdp(workgroup, operatorId, robotIndex, workgroupName, userDomain, secureToken, userId, out errorMessage))
                    {
                        return false;
                    }
                }
                else
                {
                    // Get user credentials
                    if (!CredentialHelper.GetRobotCredentials(workgroup, null, out _, out _, out _, out string userId, out errorMessage))
                    {
                        Loggers.Error($"{operatorId} - {errorMessage}");
                        return false;
                    }

                    // Single-robot mode logs in by user ID, with no robot index.
                    mSessionManager.Login(workgroup, operatorId, userId);
                }

                Loggers.Info($"Completed processing START command for Operator ID '{operatorId}'.");
                return true;
            }
            catch (Exception e)
            {
                errorMessage = $"Error occurred while starting robot '{operatorId}'. {e.Message}";
                Loggers.Error($"Error processing START command for Operator ID '{operatorId}'.", e);
            }

            // Reached only through the catch.
            return false;
        }

        /// <summary>
        /// In multi-robot mode a robot with no known session ID is reported as not running without
        /// any process lookup; in single-robot mode the runtime process is looked up with whatever
        /// session ID, possibly null, the manager returns.
        /// </summary>
        private bool IsRobotRunning(string operatorId)
        {
            int? sessionId = mSessionManager.GetSessionIdByOperatorId(operatorId);
            bool isRobotRunning = false;

            if (!mUseRdp || sessionId.HasValue)
            {
                isRobotRunning = ProcessHelper.GetRuntimeProcess(sessionId) != null;
            }

            Loggers.Debug($"{operatorId} - Is Robot running? '{isRobotRunning}'.");
            return isRobotRunning;
        }

        #region Private Class

        /// <summary>
        /// Maps the profile endpoint's JSON: HeartbeatInterval is in seconds, and LoadTime is a
        /// date-time string that GetHeartbeatInterval parses.
        /// </summary>
        private class RpaProfileResponse
        {
            [Newtonsoft.Json.JsonProperty("pyHeartbeatInterval")]
            public int HeartbeatInterval { get; set; }

            [Newtonsoft.Json.JsonProperty("pyReloadSettingsDateTime")]
            public string LoadTime { get; set; }
        }

        #endregion
    }
}
