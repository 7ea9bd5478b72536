/*
 * Wraps the REST calls a robot makes to Robot Manager: registering and activating, reading its
 * profile and package assignments, polling for work and fetching the linked case, reporting case
 * results, sending heartbeats and command status, and signing off. Each public method checks its
 * arguments and resolves an endpoint template through RobotManagerEndpointHelper. It then builds
 * the URL with RESTClient.BuildUrl, sends the request with the caller's HttpConfiguration, and
 * traces the outcome through Diagnostic. Most calls report failure by returning false or null
 * rather than throwing, and many also hand back the raw response through an out parameter. The
 * shared RobotInfo carries state between calls: SendCaseResult records concluded cases and the
 * failure streak that the next SendHeartbeatRpa reads, and RobotSignOff clears its registration
 * flag. GetFields and the two mapping helpers translate between class field rule names and
 * property names built from field labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.Diagnostics;
using RobotManagerConfig = RaltaRix.Security.Configuration.RobotManagerConfig;
using RaltaRix.Server;
using RaltaRix.Server.Client.Entities;
using RaltaRix.Server.Clients;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace RaltaRix.Interactions.Robotics
{
    /// <summary>
    /// Holds only constants, so everything that persists between calls lives in the RobotInfo
    /// passed in or in the endpoint cache kept by RobotManagerEndpointHelper.
    /// </summary>
    public static class RoboticsApiHelper
    {
        #region constants

        /// <summary>
        /// Heartbeat message for a robot that is stopping; SendHeartbeatRpa pairs it with the Audit
        /// message type and gives it priority over the no-work message.
        /// </summary>
        private const string RPA_HEARTBEAT_MSG_STOP = "Robot is waiting for STOP command to complete.";
        /// <summary>
        /// Heartbeat message for a robot that is waiting for work and not stopping; it is paired
        /// with the Info message type.
        /// </summary>
        private const string RPA_HEARTBEAT_MSG_NO_WORK = "Robot is waiting for available work from Robot Manager.";
        private const string RPA_HEARTBEAT_MSG_TYPE_INFO = "Info";
        private const string RPA_HEARTBEAT_MSG_TYPE_AUDIT = "Audit";
        /// <summary>
        /// Format for not-ready times in the RPA heartbeat: a compact date, a literal T, the time
        /// with milliseconds after a dot, then a space and the quoted literal GMT; values are
        /// converted to UTC before this format is applied.
        /// </summary>
        private const string GMT_FORMAT = "yyyyMMddTHHmmss.fff \"GMT\"";

        /// <summary>
        /// Data page name substituted for the {id} placeholder of the cached data endpoint when
        /// class fields are looked up.
        /// </summary>
        private const string TORROVIO_GET_CASE_DATA_PAGE_NAME = "D_pxRuleResolvedRelevantRecords";
        /// <summary>
        /// Fixed path used when no data endpoint can be resolved or no credentials are supplied; it
        /// ends in the same data page name.
        /// </summary>
        private const string TORROVIO_GET_CASE_FIELDS_PATH = "/api/v1/data/D_pxRuleResolvedRelevantRecords";
        /// <summary>
        /// Top-level JSON property that holds the array of package assignments in the package
        /// assignment response.
        /// </summary>
        private const string PACKAGE_ASSIGNMENT_JSON_FIELD_NAME = "package_assignments";

        #endregion

        #region public methods

        /// <summary>
        /// Loads the fields of a class using the authenticated HTTP configuration from the
        /// connection manager service. On a handled failure it returns false with a message in
        /// error; blank arguments throw instead.
        /// </summary>
        public static bool GetFields(string baseUrl, string className, out List<ClassField> fields, out string error)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (string.IsNullOrWhiteSpace(className))
                throw new ArgumentNullException("className");

            // Resolves the data endpoint first, which also fills the endpoint cache for this
            // server before the field request is sent.
            string fieldsEndpoint = RoboticsApiHelper.GetFieldsEndpoint(baseUrl);
            HttpConfiguration httpConfiguration = RaltaRixServerHelper.ConnectionManagerService.GetAuthenticatedHttpConfiguration();
            return InternalGetFields(baseUrl, fieldsEndpoint, className, httpConfiguration, out fields, out error);
        }

        /// <summary>
        /// Variant for explicit credentials: builds a basic-authentication configuration routed
        /// through the authentication server proxy instead of using the connection manager's
        /// configuration. Empty credentials throw before any request is made.
        /// </summary>
        public static bool GetFields(string baseUrl, SecureString userName, SecureString password, string className, out List<ClassField> fields, out string error)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (string.IsNullOrWhiteSpace(className))
                throw new ArgumentNullException("className");

            if (userName.IsNullOrEmpty())
                throw new ArgumentNullException("userName");

            if (password.IsNullOrEmpty())
                throw new ArgumentNullException("password");

            // Credentials are checked as non-empty above, so this call always queries the server's
            // endpoints rather than taking the early fallback in the credential overload.
            string fieldsEndpoint = RoboticsApiHelper.GetFieldsEndpoint(baseUrl, userName, password);
            Uri authenticationServerProxy = RaltaRixServerHelper.GetAuthenticationServerProxy();
            HttpConfiguration httpConfiguration = HttpConfigurationHelper.GetBasicHttpConfiguration(userName, password, authenticationServerProxy);
            return InternalGetFields(baseUrl, fieldsEndpoint, className, httpConfiguration, out fields, out error);
        }

        /// <summary>
        /// Returns the URL path for the class field lookup, preferring the server's advertised data
        /// endpoint and falling back to the fixed path.
        /// </summary>
        public static string GetFieldsEndpoint(string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            // establish Robot Manager cache (if it is not already in the cache)
            RaltaRixServerHelper.ConnectionManagerService.GetEndpointsForServer(baseUrl);

            // get "GetCase" endpoint from Robot Manager cache
            if (RobotManagerEndpointHelper.HasCache(baseUrl))
            {
                // Reads the cached data endpoint template; a template whose last segment is {id}
                // ends with the data page name once the placeholder is replaced.
                string endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "data", false);

                // A cache hit that yields a null or empty template falls through to the fixed
                // path, the same as a cache miss.
                if (!string.IsNullOrEmpty(endpoint))
                {
                    return endpoint.Replace("{id}", TORROVIO_GET_CASE_DATA_PAGE_NAME);
                }
            }

            // fall back to a reasonable default value (in case we can't get it from RobotManagerEndpointHelper)
            // note that this may or may not actually work, depending which version of Torrovio server we are connected to
            return TORROVIO_GET_CASE_FIELDS_PATH;
        }

        /// <summary>
        /// Credential-based variant of the endpoint lookup; the endpoint cache is filled through
        /// the authentication server proxy with the given credentials.
        /// </summary>
        public static string GetFieldsEndpoint(string baseUrl, SecureString userName, SecureString password)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            // If either credential is empty it returns the fixed path straight away, without
            // contacting the server or touching the cache.
            if (userName.IsNullOrEmpty() || password.IsNullOrEmpty())
            {
                return TORROVIO_GET_CASE_FIELDS_PATH;
            }

            Uri authenticationServerProxy = RaltaRixServerHelper.GetAuthenticationServerProxy();

            // establish Robot Manager cache (if it is not already in the cache)
            RaltaRixServerHelper.ConnectionManagerService.GetEndpointsForServer(baseUrl, authenticationServerProxy, userName, password);

            // get "GetCase" endpoint from Robot Manager cache
            if (RobotManagerEndpointHelper.HasCache(baseUrl))
            {
                string endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "data", false);

                if (!string.IsNullOrEmpty(endpoint))
                {
                    return endpoint.Replace("{id}", TORROVIO_GET_CASE_DATA_PAGE_NAME);
                }
            }

            // fall back to a reasonable default value (in case we can't get it from RobotManagerEndpointHelper)
            // note that this may or may not actually work, depending which version of Torrovio server we are connected to
            return TORROVIO_GET_CASE_FIELDS_PATH;
        }

        /// <summary>
        /// Registers a robot under robotName with a freshly generated password and reports the
        /// outcome. It returns true only for a successful response, and false with
        /// isCredentialError set for 401 or 403. It also returns false after an exception, when
        /// response may be null. robotPassword carries the generated password back so the caller
        /// can keep it.
        /// </summary>
        public static bool RegisterRobot(string robotName, string queueName, string baseUrl, HttpConfiguration httpConfig, out bool isCredentialError, out IHttpWebResponse response, out SecureString robotPassword)
        {
            if (string.IsNullOrWhiteSpace(robotName))
                throw new ArgumentNullException("robotName");

            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            // The out parameters are reset before the try so that every exit path leaves them
            // defined.
            isCredentialError = false;
            response = null;
            robotPassword = null;

            Diagnostic.TraceInfo(
                TraceCategory.ROBOTICS,
                $"Robot registration started. Robot Name: '{robotName}', Workgroup: '{queueName}', Authentication Mode: '{RaltaRixServerHelper.AuthenticationType}'.");

            try
            {
                // The helper logs its own failure details; here only the status code is traced
                // before the result is classified.
                response = InternalRegisterRobot(robotName, queueName, baseUrl, httpConfig, out robotPassword);
                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Status Code - {(int)response.StatusCode}");

                if (!response.Success)
                {
                    // Only 401 and 403 count as credential errors; other failures, such as 404 or
                    // 500, leave isCredentialError false.
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        isCredentialError = true;
                    }

                    return false;
                }

                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Robot registration succeeded.");

                return true;
            }
            catch (Exception exc)
            {
                // Exceptions are logged and turned into a false result. response stays null if the
                // request never returned, while robotPassword may already hold the generated
                // password because it is assigned before the request is sent.
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Exception thrown during robot registration.");
                Diagnostic.PublishException(exc);

                return false;
            }
        }

        /// <summary>
        /// Sends the activate command status to the commandStatus endpoint, with error in
        /// error_message (it may be null). Returns true for any status code below 300.
        /// </summary>
        public static bool ActivateRobot(string baseUrl, HttpConfiguration httpConfig, bool activate, string error)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentNullException("baseUrl");
            }

            if (httpConfig == null)
            {
                throw new ArgumentNullException("httpConfig");
            }

            string command = "activate";
            // bool.ToString yields True or False, so the body is activate=True or activate=False
            // alongside the error message.
            string status = activate.ToString();

            var contentDict = new Dictionary<string, string>()
            {
                { command, status },
                { "error_message", error }
            };

            // Exceptions from the request are not caught here and reach the caller.
            IHttpWebResponse response = InternalSendCommandStatus(baseUrl, httpConfig, contentDict);
            Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Status Code - {(int)response.StatusCode}");

            // Any code of 300 or above returns false, so a 302 is handled the same way as a 4xx or
            // 5xx.
            if ((int)response.StatusCode >= 300)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Failed to send command '{command}' status '{status}' to Robot Manager. Server response status code: '{response.StatusCode}({(int)response.StatusCode})', Error: '{response.Content.ReadAsString()}'.");

                // A 500 gets an extra trace line pointing at the package's expected load time
                // setting.
                if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, "Please ensure on Robot Manager the Package Expected Load Time value is sufficient for this package.");
                }

                return false;
            }

            Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Successfully sent command '{command}' status '{status}' to Robot Manager.");

            return true;
        }

        /// <summary>
        /// Reports whether a named command was delivered, identifying the robot by the user name
        /// from the connection manager's basic credentials.
        /// </summary>
        public static bool SendCommandStatus(string baseUrl, HttpConfiguration httpConfig, string commandName, bool delivered, string error)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentNullException("baseUrl");
            }

            if (httpConfig == null)
            {
                throw new ArgumentNullException("httpConfig");
            }

            string command = commandName;
            // The status text is either delivered or not delivered; error travels separately in
            // error_message.
            string status = delivered ? "delivered" : "not delivered";
            // Item1 of the basic credentials is used as the user name and converted to plain text
            // for the robot_id field.
            SecureString userName = RaltaRixServerHelper.ConnectionManagerService.GetBasicCredentials().Item1;

            var contentDict = new Dictionary<string, string>()
            {
                { "robot_id", userName.FromSecureString() },
                { "command", command },
                { "status", status },
                { "error_message", error }
            };

            // Same request path and 300 threshold as ActivateRobot, but without the extra hint for
            // a 500.
            IHttpWebResponse response = InternalSendCommandStatus(baseUrl, httpConfig, contentDict);
            Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Status Code - {(int)response.StatusCode}");

            if ((int)response.StatusCode >= 300)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Failed to send command '{command}' status '{status}' to Robot Manager. Server response status code: '{response.StatusCode}({(int)response.StatusCode})', Error: '{response.Content.ReadAsString()}'.");

                return false;
            }

            Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Successfully sent command '{command}' status '{status}' to Robot Manager.");

            return true;
        }

        /// <summary>
        /// Fetches the robot's profile with type=robot and wraps it in a RobotInfo named robotName.
        /// Returns null on a failed status, an empty body or an exception; response is null only in
        /// the exception case.
        /// </summary>
        public static RobotInfo GetRobotProfile(string robotName, string baseUrl, HttpConfiguration httpConfig, out IHttpWebResponse response)
        {
            if (string.IsNullOrWhiteSpace(robotName))
                throw new ArgumentNullException("robotName");

            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            // get request url for profile endpoint of Robot Manager API endpoint v2+
            string endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "profile", true) + "?type=robot";
            // The profile endpoint comes from the cache with its type query appended; the RDA
            // variant asks for AttendedRPA instead.
            string requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            try
            {
                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Executing request - " + requestUrl);
                response = RESTClient.ExecuteRequest(requestUrl, "GET", null, httpConfig);
                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Status Code - {(int)response.StatusCode}");

                if (!response.Success)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Get robot profile failed. Robot Name: '{robotName}', Status Code: '{response.StatusCode}'.");
                    LogHttpError(response, requestUrl);
                    return null;
                }

                // A null deserialized body is treated as invalid content and logged together with
                // the raw response.
                var content = response.Content.ReadAs<RobotContent>();
                if (content == null)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Empty or invalid robot profile content received. Robot Name: '{robotName}', Status Code: '{response.StatusCode}'.");
                    LogHttpError(response, requestUrl);
                    return null;
                }

                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Get robot profile succeeded.");

                // RobotInfo is built from the profile content plus the robot name; every profile
                // property is then written to the verbose trace.
                var robotInfo = new RobotInfo(content, robotName);

                #region TRACING
                Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, "Robot profile payload values retrieved are:");
                foreach (var key in robotInfo.RobotProfileProperties.Keys)
                {
                    Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, key + " : " + robotInfo.RobotProfileProperties[key]);
                }
                #endregion TRACING

                return robotInfo;
            }
            catch (Exception exc)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Exception thrown while getting Robot profile.");
                Diagnostic.PublishException(exc);

                // response is cleared so callers never see a partial response after an exception.
                response = null;
                return null;
            }
        }

        /// <summary>
        /// Attended variant of the profile fetch: same flow with type=AttendedRPA, no robot name,
        /// no response out parameter, and traces prefixed with RDA.
        /// </summary>
        public static RobotInfo GetRobotProfileRda(string baseUrl, HttpConfiguration httpConfig)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            // get request url for profile endpoint of Robot Manager API endpoint v2+
            var endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "profile", true) + "?type=AttendedRPA";
            var requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            try
            {
                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "RDA - Executing request - " + requestUrl);
                var response = RESTClient.ExecuteRequest(requestUrl, "GET", null, httpConfig);
                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"RDA - Status Code - {(int)response.StatusCode}");

                if (!response.Success)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, $"RDA - Get robot profile failed. Status Code: '{response.StatusCode}'.");
                    LogHttpError(response, requestUrl);
                    return null;
                }

                var content = response.Content.ReadAs<RobotContent>();
                if (content == null)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, $"RDA - Empty or invalid robot profile content received. Status Code: '{response.StatusCode}'.");
                    LogHttpError(response, requestUrl);
                    return null;
                }

                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "RDA - Get robot profile succeeded.");

                // No robot name is known in this flow, so null is passed.
                var robotInfo = new RobotInfo(content, null);

                #region TRACING
                Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, "RDA - Robot profile payload values retrieved are:");
                foreach (var key in robotInfo.RobotProfileProperties.Keys)
                {
                    Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, "RDA - " + key + " : " + robotInfo.RobotProfileProperties[key]);
                }
                #endregion TRACING

                return robotInfo;
            }
            catch (Exception exc)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "RDA - Exception thrown while getting Robot profile.");
                Diagnostic.PublishException(exc);

                return null;
            }
        }

        /// <summary>
        /// Reads the robot's package assignments. Null means failure (a non-200 status or an
        /// exception), while an empty list means success with nothing assigned.
        /// </summary>
        public static List<IPackageAssignment> GetPackageAssignment(string baseUrl, HttpConfiguration httpConfig, out IHttpWebResponse response)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            response = null;

            // get request url for package assignment endpoint of Robot Manager API endpoint v2+
            var endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "packageAssignments", true);
            var requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            try
            {
                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Executing request - " + requestUrl);
                response = RESTClient.ExecuteRequest(requestUrl, "GET", null, httpConfig);
                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Get robot package assignment response code: {(int)response.StatusCode}");

                // Only exactly 200 is accepted, so another success code such as 204 also returns
                // null.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Get robot package assignment failed. Unexpected status code: '{response.StatusCode}'.");
                    return null;
                }

                var list = new List<IPackageAssignment>();

                var responseString = response.Content.ReadAsString();

                // A blank body is a valid empty result rather than an error.
                if (string.IsNullOrWhiteSpace(responseString))
                {
                    return list;
                }

                // A body that is not a JSON object makes Parse throw, and the catch turns that
                // into null.
                var pkgAssignmentsToken = JObject.Parse(responseString).GetValue(PACKAGE_ASSIGNMENT_JSON_FIELD_NAME);
                if (pkgAssignmentsToken == null)
                {
                    return list;
                }

                // Each element is deserialized on its own, so an incomplete entry can be skipped
                // without rejecting the rest.
                foreach (var pkgAssignmentToken in pkgAssignmentsToken)
                {
                    // Elements without child values, such as empty objects or bare strings, are
                    // skipped.
                    if (pkgAssignmentToken.HasValues)
                    {
                        var pkg = JsonConvert.DeserializeObject<PackageAssignmentRobotManager>(pkgAssignmentToken.ToString());
                        // An entry is kept only if it has both a package ID and a version string;
                        // an entry with an ID but no version is dropped.
                        if (pkg is not null && !string.IsNullOrEmpty(pkg.PackageId) && !string.IsNullOrEmpty(pkg.VersionString))
                        {
                            list.Add(pkg);
                        }
                    }
                }

                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Get robot package assignment succeeded.");

                return list;
            }
            catch (Exception exc)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Exception thrown while getting robot package assignment.");
                Diagnostic.PublishException(exc);
                return null;
            }
        }

        /// <summary>
        /// Polls for the next work assignment, then fetches its case. Returns a WorkItem holding
        /// the automation name, the assignment ID and the case's content values as strings. Null
        /// covers no work, errors at either step and a missing automation; response holds the last
        /// HTTP response received.
        /// </summary>
        public static WorkItem GetNextWorkItem(string baseUrl, HttpConfiguration httpConfig, out IHttpWebResponse response)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            response = null;

            #region TRACE

            Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Robot checking for work.");

            #endregion TRACE

            // get request url
            string endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "workAssignments_GET", true);
            string requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            WorkAssignment workAssignment;

            // get next available robot work assignment
            try
            {
                // A transport failure is logged with its message and reported as null, the same as
                // no work.
                response = RESTClient.ExecuteRequest(requestUrl, "GET", null, httpConfig);
            }
            catch (Exception exc)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Error polling for work: '" + exc.Message + "'.");
                return null;
            }

            // A 404 from the work endpoint is the normal no-work signal, so it is traced at info
            // level rather than as an error.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                #region TRACE

                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "No work to do.");

                #endregion TRACE

                return null;
            }

            if (!response.Success)
            {
                #region TRACE

                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Unexpected return code from polling for work.");
                LogHttpError(response, requestUrl);

                #endregion TRACE

                return null;
            }

            // parse work assignment
            try
            {
                // A deserialization failure returns null without logging the HTTP response.
                workAssignment = response.Content.ReadAs<WorkAssignment>();
            }
            catch (Exception exc)
            {
                #region TRACE

                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Error creating WorkAssignment from response: '" + exc.Message + "'.");

                #endregion TRACE

                return null;
            }

            // cancel work if there is not an automation specified
            if (string.IsNullOrWhiteSpace(workAssignment?.AutomationId))
            {
                #region TRACE

                // A null assignment, or one without an automation ID, is dropped here, before the
                // case is requested.
                Diagnostic.TraceWarning(TraceCategory.ROBOTICS, "WorkAssignment does not specify automation name.");

                #endregion TRACE

                return null;
            }

            // prepare the return value
            var workItem = new WorkItem()
            {
                AutomationName = workAssignment.AutomationId,
                AssignmentId = workAssignment.AssignmentId
            };

            // get request url for case endpoint of Robot Manager API endpoint v2+
            endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "cases", true).Replace("{id}", workAssignment.CaseId);
            // The case endpoint template has {id} replaced by the assignment's case ID.
            requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            // get case
            try
            {
                response = response = RESTClient.ExecuteRequest(requestUrl, "GET", null, httpConfig);
            }
            catch (Exception exc)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Got WorkAssignment but error GET case: '" + exc.Message + "'.");
                return null;
            }

            #region TRACE

            // At this step a 404 means the case referenced by the assignment is missing, so it is
            // logged as an error, unlike the no-work 404 above.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Got WorkAssignment but case not found. CaseId: '" + workAssignment.CaseId + "'.");
                LogHttpError(response, requestUrl);
                return null;
            }

            if (!response.Success)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Unexpected return code from GET case. CaseId: '" + workAssignment.CaseId + "'.");
                LogHttpError(response, requestUrl);
                return null;
            }

            #endregion TRACE

            // parse and pull out inputs
            try
            {
                var responseString = response.Content.ReadAsString();
                // A body that is not a JSON object makes Parse throw, and the catch returns null.
                JToken caseResponse = JObject.Parse(responseString);
                // transform content of response into input dictionary
                var content = caseResponse.SelectToken("content");

                // If content is absent, SelectToken returns null and iterating it throws, so the
                // catch returns null; children that are not properties are ignored. Each value is
                // stored as its JSON text: content with Amount 5 and Name "x" gives Amount=5 and
                // Name=x.
                foreach (JToken prop in content)
                {
                    var jProp = prop as JProperty;
                    if (jProp != null)
                    {
                        workItem.InputValues.Add(jProp.Name, jProp.Value.ToString());
                    }
                }

                return workItem;
            }
            catch (Exception exc)
            {
                #region TRACE

                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Error parsing WorkItem from case response: '" + exc.Message + "'.");

                #endregion TRACE

                return null;
            }
        }

        /// <summary>
        /// Sends completion results for an automation to Robot Manager to allow Torrovio to process the results appropriately.
        /// </summary>
        public static bool SendCaseResult(RobotInfo robotInfo, string baseUrl, HttpConfiguration httpConfig, Dictionary<string, object> modifiedValueDict, WorkItem workItem, CompletionStatus completionStatus, string code, string message, bool sendCaseLogs, string caseLogs, out IHttpWebResponse response)
        {
            // Records the outcome on robotInfo before anything is sent, so the concluded-case list
            // and failure streak change even when the POST later fails. Returns true only for a
            // successful response; exceptions give false and are not rethrown.
            if (robotInfo == null)
                throw new ArgumentNullException("robotInfo");

            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            if (modifiedValueDict == null)
                throw new ArgumentNullException("modifiedValueDict");

            if (workItem == null)
                throw new ArgumentNullException("workItem");

            // Failure streak example: with 2 consecutive failures, DidNotComplete makes it 3, and
            // any other status resets it to 0.
            response = null;

            // Add to list of concluded cases for the heartbeat — which will be sent after this method
            robotInfo.ConcludedCases.Add(new ConcludedCaseDetails() { CaseConcludedTime = DateTime.Now, ConcludedCaseStatus = completionStatus });

            // Update current consecutive failure count
            robotInfo.CurrentConsecutiveFailures = completionStatus == CompletionStatus.DidNotComplete
                ? robotInfo.CurrentConsecutiveFailures + 1
                : 0;

            // Each modified value is added to the request's content body under its own key, in the
            // dictionary's enumeration order.
            var reportWorkResultRequest = new ReportWorkResultRequest();
            
            foreach(var key in modifiedValueDict.Keys)
            {
                reportWorkResultRequest.AddValueToContentBody(key, modifiedValueDict[key]);
            }
            
            // Reads the Description attribute of the enum member through reflection. An undefined
            // enum value yields null, and each member used here must carry a Description because
            // element 0 is read directly.
            string completionStatusDescription = ((DescriptionAttribute[])completionStatus.GetType().GetField(completionStatus.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false))?[0].Description;
            reportWorkResultRequest.AddAutomationResult(workItem.AutomationName, completionStatusDescription, code, message);

            // Case logs are attached only when sendCaseLogs is set; otherwise caseLogs is ignored.
            if (sendCaseLogs)
            {
                reportWorkResultRequest.AddRobotActivityLog(caseLogs);
            }

            // get request url
            string endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "workAssignments_POST", true).Replace("{AssignmentKey}", workItem.AssignmentId);
            // The POST endpoint's {AssignmentKey} placeholder is replaced by the work item's
            // assignment ID.
            string requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            try
            {
                response = RESTClient.ExecuteRequest(requestUrl, "POST", JsonConvert.SerializeObject(reportWorkResultRequest), httpConfig);

                if (!response.Success)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, "Send case result failed. Case completion status: '" + completionStatusDescription + "'.");
                    LogHttpError(response, requestUrl);

                    return false;
                }

                Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, "Send case result succeeded. Case completion status: '" + completionStatusDescription + "'.");
                return true;
            }
            catch (Exception exc)
            {
                // Exceptions are reported only through the trace and a false result; response
                // stays null.
                Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Error POST case result. Case completion status: '{completionStatusDescription}'. Error: '{exc.Message}'.");
                return false;
            }
        }

        /// <summary>
        /// Sends a heartbeat message to Robot Manager specifically for a RPA robot. This allows Torrovio to display status information for this robot on various dashboards.
        /// </summary>
        public static void SendHeartbeatRpa(RobotInfo robotInfo, string baseUrl, HttpConfiguration httpConfig, bool waitForAutomations, DateTime? notReadyStartTime, DateTime? notReadyEndTime, double notReadyMin, out IHttpWebResponse response)
        {
            // Builds the heartbeat from robotInfo's ready status, package, version and
            // configuration plus metrics, then posts it. Failures and exceptions are only traced,
            // so callers inspect response, which stays null after an exception.
            if (robotInfo == null)
                throw new ArgumentNullException("robotInfo");

            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            response = null;

            // build heartbeat request
            var heartbeat = new RobotHeartbeatRequest() { IsRobotReady = robotInfo.AutomationStatus, PackageId = robotInfo.PackageId, PackageVersion = robotInfo.PackageVersion, ConfigurationId = robotInfo.ConfigurationId };

            // Stopping takes priority over waiting for work; with neither flag set, no message or
            // message type is assigned.
            if (robotInfo.IsStopping)
            {
                heartbeat.Message = RPA_HEARTBEAT_MSG_STOP;
                heartbeat.MessageType = RPA_HEARTBEAT_MSG_TYPE_AUDIT;
            }
            else if (robotInfo.IsWaitingForWork)
            {
                heartbeat.Message = RPA_HEARTBEAT_MSG_NO_WORK;
                heartbeat.MessageType = RPA_HEARTBEAT_MSG_TYPE_INFO;
            }

            // The metrics below send the failure streak kept by SendCaseResult, and format
            // notReadyMin with the invariant culture so 2.5 is sent as 2.5 rather than 2,5 on a
            // comma-decimal machine.
            heartbeat.WaitForAutomations = waitForAutomations;

            // Add robot metrics
            heartbeat.RobotMetrics = new RobotMetrics()
            {
                ConsecutiveFailures = robotInfo.CurrentConsecutiveFailures.ToString(),
                MinutesNotReady = notReadyMin.ToString(CultureInfo.InvariantCulture)
            };

            // Add robot not ready times if provided
            if (notReadyStartTime.HasValue)
            {
                // Local times are converted to UTC before formatting so the value matches the GMT
                // suffix; a null start or end time leaves that field unset.
                heartbeat.RobotMetrics.NotReadyStartDateTime = notReadyStartTime.Value.ToUniversalTime().ToString(GMT_FORMAT, CultureInfo.InvariantCulture);
            }

            // Add robot not ready times if provided
            if (notReadyEndTime.HasValue)
            {
                heartbeat.RobotMetrics.NotReadyEndDateTime = notReadyEndTime.Value.ToUniversalTime().ToString(GMT_FORMAT, CultureInfo.InvariantCulture);
            }

            // Add recent cases completion metrics
            if (robotInfo.ConcludedCases.Count > 0 && robotInfo.RuntimeEvaluationIntervalMin > 0)
            {
                // Count the cases concluded since the evaluation interval start time
                DateTime endTime = DateTime.Now;
                // Window example: with a 60-minute interval, cases concluded 10 and 90 minutes ago
                // give casesConcluded 1, and casesNotCompleted is 1 only if that recent case did
                // not complete. Both counts go to the verbose trace.
                DateTime startTime = endTime.Subtract(TimeSpan.FromMinutes(robotInfo.RuntimeEvaluationIntervalMin));

                // The window includes cases concluded exactly at the start time.
                int casesConcluded = robotInfo.ConcludedCases.Count(x => x.CaseConcludedTime.CompareTo(startTime) >= 0);
                int casesNotCompleted = robotInfo.ConcludedCases.Count(x => x.CaseConcludedTime.CompareTo(startTime) >= 0 && x.ConcludedCaseStatus == CompletionStatus.DidNotComplete);

                Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, $"In the last evaluation interval {robotInfo.RuntimeEvaluationIntervalMin} minutes, number of cases concluded are {casesConcluded} and number of cases did not complete are {casesNotCompleted}.");
            }

            // get request url
            var endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "heartbeat", true);
            var requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            // POST the message
            try
            {
                response = RESTClient.ExecuteRequest(requestUrl, "POST", JsonConvert.SerializeObject(heartbeat), httpConfig);

                // On a failed response the error is logged and the method returns; the response is
                // still passed back to the caller.
                if (!response.Success)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, "Send heartbeat failed.");
                    LogHttpError(response, requestUrl);
                    return;
                }

                Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, "Send heartbeat succeeded.");
            }
            catch (Exception exc)
            {
                #region TRACE

                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Error POST heartbeat message: '" + exc.Message + "'.");

                #endregion TRACE
            }
        }

        /// <summary>
        /// Sends a heartbeat message to Robot Manager specifically for a RDA robot. This allows Torrovio to display status information for this robot on various dashboards.
        /// </summary>
        public static bool SendHeartbeatRda(RobotInfo robotInfo, string baseUrl, HttpConfiguration httpConfig, bool waitForAutomations, out string command)
        {
            // Posts an attended heartbeat carrying only the ready flag and waitForAutomations, and
            // returns any command the server sends back. Returns false on a failed response or an
            // exception, in which case command stays null.
            if (robotInfo == null)
                throw new ArgumentNullException("robotInfo");

            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            command = null;

            // build heartbeat request
            var heartbeat = new RobotHeartbeatRequest
            {
                IsRobotReady = robotInfo.AutomationStatus,
                WaitForAutomations = waitForAutomations,
                // Add empty robot metrics — we have no robot metrics for RDA
                RobotMetrics = new RobotMetrics()
            };

            try
            {
                // get request url
                var endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "heartbeat", true) + "?type=AttendedRPA";
                // Endpoint resolution happens inside the try here, so a lookup failure also
                // produces false instead of propagating.
                var requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

                var response = RESTClient.ExecuteRequest(requestUrl, "POST", JsonConvert.SerializeObject(heartbeat), httpConfig);

                if (!response.Success)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, "RDA - Send heartbeat failed.");
                    LogHttpError(response, requestUrl);
                    return false;
                }

                Diagnostic.TraceVerbose(TraceCategory.ROBOTICS, "RDA - Send heartbeat succeeded.");

                // Extract the command from the heartbeat response
                var responseString = response.Content.ReadAsString();
                // An empty body still counts as success, with no command.
                if (!string.IsNullOrWhiteSpace(responseString))
                {
                    JToken heartbeatResponse = JObject.Parse(responseString);
                    // command is the top-level command property read as a string, or null when
                    // that property is absent.
                    command = (string)heartbeatResponse.SelectToken("command");
                }

                return true;
            }
            catch (Exception exc)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "RDA - Error POST heartbeat message.");
                Diagnostic.PublishException(exc);

                return false;
            }
        }

        /// <summary>
        /// Sends a message to Robot Manager to sign off the robot before shutting down.
        /// </summary>
        public static void RobotSignOff(RobotInfo robotInfo, string baseUrl, HttpConfiguration httpConfig, out IHttpWebResponse response)
        {
            if (robotInfo == null)
                throw new ArgumentNullException("robotInfo");

            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException("baseUrl");

            if (httpConfig == null)
                throw new ArgumentNullException("httpConfig");

            response = null;

            // get request url for sign off
            string endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "signoff", true);
            string requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            // Posts a fixed sign-off body. Any failure or exception is only traced, and the robot
            // is marked unregistered afterwards whatever the server answers.
            Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Robot sign off started. Robot name: '" + robotInfo.RobotName + "'.");

            try
            {
                // build sign off request
                var body = new
                {
                    Action = "Torrovio-Robot-Signoff",
                    IndicatedActivity = "pyStartCase"
                };
                // The anonymous object serializes to a JSON object with Action and
                // IndicatedActivity under their names as written.
                var bodyString = JsonConvert.SerializeObject(body);

                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Executing request - " + requestUrl);
                response = RESTClient.ExecuteRequest(requestUrl, "POST", bodyString, httpConfig);

                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Status Code - {(int)response.StatusCode}");

                // log error if sign off is not successful
                if (!response.Success)
                {
                    Diagnostic.TraceError(TraceCategory.ROBOTICS, "Robot sign off failed.");
                    LogHttpError(response, requestUrl);
                }
                else
                {
                    Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Robot sign off succeeded.");
                }
            }
            catch (Exception exc)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Exception thrown during robot sign off.");
                Diagnostic.PublishException(exc);
            }

            // mark the robot as no longer registered
            robotInfo.IsRegistered = false;
        }

        /// <summary>
        /// Transforms input label into valid PRPC property name by replacing spaces with underscores and stripping invalid characters.
        /// </summary>
        public static string FormatLabelAsPropertyName(string label)
        {
            // replace spaces with underscores
            var formattedLabel = label.Replace(" ", "_");

            // remove invalid characters
            formattedLabel = Regex.Replace(formattedLabel, @"[^\w-]", "");

            // Example: First Name (Legal) becomes First_Name_(Legal) after the space step, then
            // First_Name_Legal once everything other than word characters and hyphens is removed.
            // A null label throws from Replace, and different labels can produce the same name,
            // such as A B and A_B.
            return formattedLabel;
        }

        /// <summary>
        /// Re-keys values from rule name to formatted field label, visiting activity.Fields in
        /// order. Fields without a value are skipped and extra keys in keyValues are ignored; two
        /// fields whose labels format to the same name make Add throw.
        /// </summary>
        public static Dictionary<string, object> MapRuleNameToPropertyName(IRobotActivity activity, Dictionary<string, object> keyValues)
        {
            if (activity == null)
                throw new ArgumentNullException("activity");

            if (keyValues == null)
                throw new ArgumentNullException("keyValues");

            // create the dictionary to be returned
            var mappedDictionary = new Dictionary<string, object>();

            // pull values from case into a dictionary of name/value pairs
            foreach (ClassField field in activity.Fields)
            {
                object fieldValue;
                if (keyValues.TryGetValue(field.RuleName, out fieldValue))
                {
                    string formattedName = FormatLabelAsPropertyName(field.Label);
                    mappedDictionary.Add(formattedName, fieldValue);
                }
            }

            return mappedDictionary;
        }

        /// <summary>
        /// Inverse of MapRuleNameToPropertyName: looks each field up by its formatted label and
        /// stores the value under the rule name. The same skipping applies, and a repeated rule
        /// name makes Add throw.
        /// </summary>
        public static Dictionary<string, object> MapPropertyNameToRuleName(IRobotActivity activity, Dictionary<string, object> keyValues)
        {
            if (activity == null)
                throw new ArgumentNullException("activity");

            if (keyValues == null)
                throw new ArgumentNullException("keyValues");

            // create the dictionary to be returned
            var mappedDictionary = new Dictionary<string, object>();

            // pull values from case into a dictionary of name/value pairs
            foreach (ClassField field in activity.Fields)
            {
                string formattedName = FormatLabelAsPropertyName(field.Label);
                object fieldValue;
                if (keyValues.TryGetValue(formattedName, out fieldValue))
                {
                    mappedDictionary.Add(field.RuleName, fieldValue);
                }
            }

            return mappedDictionary;
        }

        #endregion public methods




        #region private methods

        /// <summary>
        /// Builds the registration body from the requested operator ID, the workgroup only when it
        /// is non-blank, and a newly generated password, then posts it to the register endpoint.
        /// Exceptions are not caught here; RegisterRobot catches them.
        /// </summary>
        private static IHttpWebResponse InternalRegisterRobot(string robotName, string robotWorkgroup, string baseUrl, HttpConfiguration httpConfig, out SecureString robotPassword)
        {
            // build body for robot registration
            var content = new Dictionary<string, string>()
            {
                { "RequestedOperatorID", robotName }
            };
            if (!string.IsNullOrWhiteSpace(robotWorkgroup))
            {
                content.Add("Workgroup", robotWorkgroup);
            }

            // Generate password
            robotPassword = RobotManagerConfig.GenerateRobotPassword();

            // The password is converted to plain text only for the JSON body; the SecureString
            // form goes back to the caller.
            content.Add("Password", robotPassword.FromSecureString());

            // Get request url
            string endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "register", true);
            string requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);

            // Send the request
            Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Executing request - " + requestUrl);
            IHttpWebResponse response = RESTClient.ExecuteRequest(requestUrl, "POST", JsonConvert.SerializeObject(content), httpConfig);

            if (!response.Success)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Robot registration failed.");
                // The failure is logged against the URL recorded on the response itself.
                LogHttpError(response, response.RequestUri.ToString());

                // Both branches return the response, and the caller decides success from
                // response.Success.
                return response;
            }
            else
            {
                return response;
            }
        }

        /// <summary>
        /// Logs a message about the HTTP error.
        /// </summary>
        private static void LogHttpError(IHttpWebResponse response, string requestUrl)
        {
            // log a message about the error
            Diagnostic.TraceError(TraceCategory.ROBOTICS, "Error requesting data from Torrovio. " + requestUrl);
            // The body is read as text so the server's error content appears in the trace next to
            // the status name and number.
            Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Code: {response.StatusCode}({(int)response.StatusCode}), Content: {response.Content.ReadAsString()}");
        }

        /// <summary>
        /// Shared by ActivateRobot and SendCommandStatus: posts the flat string dictionary as a
        /// JSON object to the commandStatus endpoint and returns the raw response, without catching
        /// exceptions.
        /// </summary>
        private static IHttpWebResponse InternalSendCommandStatus(string baseUrl, HttpConfiguration httpConfig, Dictionary<string, string> contentDict)
        {
            #region Get request url
            string endpoint = RobotManagerEndpointHelper.GetEndpoint(baseUrl, "commandStatus", true);
            string requestUrl = RESTClient.BuildUrl(baseUrl, endpoint);
            #endregion

            Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Executing request - " + requestUrl);

            // Send the request
            return RESTClient.ExecuteRequest(requestUrl, "POST", JsonConvert.SerializeObject(contentDict), httpConfig);
        }

        /// <summary>
        /// Queries the fields endpoint for the properties of className and fills fields, which is
        /// never null on return; error is empty on success. Only AggregateException from the
        /// request is caught here; other exceptions propagate.
        /// </summary>
        private static bool InternalGetFields(string baseUrl, string fieldsEndpoint, string className, HttpConfiguration httpConfig, out List<ClassField> fields, out string error)
        {
            fields = new List<ClassField>();
            error = string.Empty;

            #region Get request url
            // These pairs go to BuildUrl as request data, selecting property rules for the given
            // context class.
            var requestData = new Dictionary<string, string>()
            {
                { "ContextClass", className },
                { "RecordType", "Rule-Obj-Property" }
            };

            string requestUrlWithData = RESTClient.BuildUrl(baseUrl, fieldsEndpoint, requestData);
            #endregion

            #region Execute request
            IHttpWebResponse response;

            try
            {
                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, "Executing request - " + requestUrlWithData);
                response = RESTClient.ExecuteRequest(requestUrlWithData, "GET", null, httpConfig);

                Diagnostic.TraceInfo(TraceCategory.ROBOTICS, $"Status Code - {(int)response.StatusCode}");
            }
            catch (AggregateException exc)
            {
                Diagnostic.TraceError(TraceCategory.ROBOTICS, "Error connecting to server '" + requestUrlWithData + "'.");
                Diagnostic.PublishException(exc);

                error = "Error connecting to server.";
                return false;
            }

            if (!response.Success)
            {
                // log a message about the error
                LogHttpError(response, requestUrlWithData);

                error = "Server response failure.";
                // Example: a 401 produces Server response failure. Invalid credentials., while any
                // other failed status ends with Unexpected server response.
                error += response.StatusCode == HttpStatusCode.Unauthorized ? " Invalid credentials." : " Unexpected server response.";

                return false;
            }

            var jsonText = response.Content.ReadAsString();

            // A blank body counts as failure here, unlike the package assignment call, where it
            // means an empty list.
            if (string.IsNullOrWhiteSpace(jsonText))
            {
                error = "No class information returned from Torrovio.";
                return false;
            }
            #endregion

            #region Parse json
            try
            {
                var classDef = JsonConvert.DeserializeObject<ClassDefinition>(jsonText);

                // A JSON null body or a missing field list still succeeds, with an empty list.
                fields = classDef?.Fields ?? new List<ClassField>();
            }
            catch (Exception exc)
            {
                #region TRACE

                // The full JSON text is traced with the URL to help diagnose parse failures.
                Diagnostic.TraceError(TraceCategory.ROBOTICS, $"Error parsing json. Url: {requestUrlWithData} Json: '{jsonText}'");
                Diagnostic.PublishException(exc);

                error = "Error parsing response body.";
                return false;

                #endregion TRACE
            }
            #endregion

            return true;
        }

        #endregion private methods
    }
}
