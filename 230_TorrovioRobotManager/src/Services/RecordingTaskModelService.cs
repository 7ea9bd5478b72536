/*
 * Fetches recording task models from the connected server as raw, unparsed JSON text, either one
 * model by recording id or the list of all models. Both methods first check that the server is
 * enabled and connected. They then build a URL from an endpoint returned by the endpoints service
 * and the server URL, and send a blocking GET through an authenticated HttpClient. Every failure,
 * including exceptions, is reported as false, with the details written only to the log.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.RaltaRix.Recording;
using Torrovio.Shared;
using RaltaRix.Server;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;
using RaltaRix;
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using System;
using System.Net.Http;
using Torrovio.RaltaRix.Services;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Service class responsible for workflow/process recording task model operations
    /// </summary>
    [Service(typeof(IRecordingTaskModelService), ServiceType.Exclusive, SupportedContainers = Constants.DEV | SupportedContainers.Studio)]
    public class RecordingTaskModelService : IRecordingTaskModelService
    {
        private readonly ILogger mLogger;
        private readonly IRobotManagerEndpointsService mEndpointsService;
        private readonly IServerConnectionService mServerConnectionService;

        public RecordingTaskModelService(ILogger logger, IRobotManagerEndpointsService endpointsService, IServerConnectionService serverConnectionService)
        {
            mLogger = logger;
            mEndpointsService = endpointsService;
            mServerConnectionService = serverConnectionService;
        }

        #region Public Methods

        /// <summary>
        /// Downloads the task model for the specified recordingId
        /// </summary>
        /// <param name="recordingId">Process recording id</param>
        /// <param name="recordingName">Process recording name</param>
        /// <param name="taskModelJson">The task model on the server, if found</param>
        /// <returns>Returns true if successful, otherwise, false</returns>
        public bool DownloadTaskModel(string recordingId, string recordingName, out string taskModelJson)
        {
            // A null or empty id or name throws ArgumentNullException before any server check. The
            // name is used only in log messages.
            if (string.IsNullOrEmpty(recordingId))
            {
                throw new ArgumentNullException(nameof(recordingId));
            }
            if (string.IsNullOrEmpty(recordingName))
            {
                throw new ArgumentNullException(nameof(recordingName));
            }

            // Set before the connection check, so every false return leaves an empty string rather
            // than null.
            taskModelJson = string.Empty;

            // An enabled server that is not connected is refused as well, without sending any
            // request.
            if (!mServerConnectionService.IsServerEnabled || !mServerConnectionService.IsConnected)
            {                
                mLogger.LogError<RecordingTaskModelService>(RuntimeLoggerConsts.RECORDING, $"Cannot download recording task model '{recordingName}({recordingId})'. Server is not connected.");
                return false;
            }

            try
            {
                string format = mEndpointsService.GetEndpoint(mServerConnectionService.ServerUrl, "taskModel_GET", true);
                // The endpoint holds a {taskModelId} placeholder that is replaced by the recording
                // id. For example, a template such as "models/{taskModelId}" with id "42" becomes
                // "models/42", which is then joined to the server URL.
                string endPoint = format.Replace("{taskModelId}", recordingId);
                string url = RESTClient.UrlCombine(mServerConnectionService.ServerUrl, endPoint);

                var mClient = mServerConnectionService.GetAuthenticatedHttpClient(out _);
                // Result blocks the calling thread until the response arrives. A request failure
                // surfaces as an exception and ends in the catch block.
                var response = mClient.GetAsync(url).Result;

                if (!response.IsSuccessStatusCode)
                {
                    // Any non-success status is logged with its name and number, for example
                    // NotFound(404), and reported as false.
                    mLogger.LogError<RecordingTaskModelService>(RuntimeLoggerConsts.RECORDING, $"Failed to download recording task model. Server response '{response.StatusCode}({(int)response.StatusCode})'.");
                    return false;
                }

                taskModelJson = response.Content.ReadAsStringAsync().Result;                               

                mLogger.LogInformation<RecordingTaskModelService>(RuntimeLoggerConsts.RECORDING, $"Successfully downloaded recording task model '{recordingName}({recordingId})'.");                

                return true;
            }
            catch (Exception ex)
            {
                mLogger.LogError<RecordingTaskModelService>(RuntimeLoggerConsts.RECORDING, ex, $"Exception while Downloading recording task model '{recordingName}({recordingId})'.");
                return false;
            }
        }

        /// <summary>
        /// Get a list of task models on the server
        /// </summary>
        /// <param name="taskModelsJson">JSON string containing the list of task models</param>
        /// <returns>True if successful, otherwise, false </returns>
        public bool GetTaskModelList(out string taskModelsJson)
        {
            // Here every false return leaves null, unlike DownloadTaskModel, which leaves an empty
            // string.
            taskModelsJson = null;
            if (!mServerConnectionService.IsServerEnabled || !mServerConnectionService.IsConnected)
            {                
                mLogger.LogError<RecordingTaskModelService>(RuntimeLoggerConsts.RECORDING, "Cannot download recording task models list. Server is not connected.");
                return false;
            }

            try
            {
                // The list endpoint has no placeholder, so the returned path is joined to the
                // server URL as it is.
                string endPoint = mEndpointsService.GetEndpoint(mServerConnectionService.ServerUrl, "taskModelList_GET", true);                
                string url = RESTClient.UrlCombine(mServerConnectionService.ServerUrl, endPoint);

                var mClient = mServerConnectionService.GetAuthenticatedHttpClient(out _);
                var response = mClient.GetAsync(url).Result;

                if (!response.IsSuccessStatusCode)
                {
                    mLogger.LogError<RecordingTaskModelService>(RuntimeLoggerConsts.RECORDING, $"Failed to get recording task models list. Server response '{response.StatusCode}({(int)response.StatusCode})'.");
                    return false;
                }

                taskModelsJson = response.Content.ReadAsStringAsync().Result;                

                return true;
            }
            catch (Exception ex)
            {
                // The exception goes only to the log; the caller sees just false.
                mLogger.LogError<RecordingTaskModelService>(RuntimeLoggerConsts.RECORDING, ex, "Exception while Downloading recording task models list.");
                return false;
            }            
        }

        #endregion
    }
}
