/*
 * Decides whether a server-side AI endpoint can be used and supplies what is needed to call it: a
 * full URL and an authenticated HttpClient. ConnectToAIServer checks that the server is enabled,
 * connects if needed, then asks the endpoints service whether the named endpoint exists,
 * optionally showing any refusal to the user. Connect makes one attempt without prompting, unless
 * basic authentication is in use and a credential dialog service is available. In that case it
 * repeats a credential dialog, shown through the UI thread invoker, until a connection succeeds or
 * the user cancels.
 */
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;
using RaltaRix.Interactions;
using RaltaRix.Server;
using RaltaRix.Server.Clients;
using RaltaRix.Utils.Extensions;
using System;
using System.Net.Http;
using RaltaRix;
using RaltaRix.Server.Configuration;

namespace Torrovio.RobotManager.Services
{
    /// <summary>
    /// Service class responsible for getting basic information about AI usage on the server
    /// </summary>
    [Service(typeof(IRobotManagerAIService), ServiceType.Exclusive, SupportedContainers = Constants.APPLICATION | Constants.DESIGN_MODE | Constants.RUNTIME)]    
    public class RobotManagerAIService : IRobotManagerAIService
    {
        private readonly ILogger mLogger;
        private readonly IServerConnectionService mServerConnectionService;
        private readonly IRobotManagerEndpointsService mRobotManagerEndpointsService;
        private readonly IDIProvider mDiProvider;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly IMessageService mMessageService;

        public RobotManagerAIService(ILogger logger, IServerConnectionService serverConnectionService, IRobotManagerEndpointsService robotManagerEndpointsService, IDIProvider diProvider, IUIThreadInvoker uiThreadInvoker, IMessageService messageService)
        {
            mLogger = logger;            
            mServerConnectionService = serverConnectionService;
            mRobotManagerEndpointsService = robotManagerEndpointsService;
            mDiProvider = diProvider;
            mUiThreadInvoker = uiThreadInvoker;
            mMessageService = messageService;
        }

        #region IRobotMangerAIService

        /// <summary>
        /// Prompts user to login to the server if required and the server has the required end point implemented
        /// </summary>
        /// <param name="endPoint">Name of the AI end point</param>
        /// <returns>True if connected and required end point if AI is supported</returns>
        public virtual bool ConnectToAIServer(string endPoint, bool showMessage, out string message)
        {
            if (string.IsNullOrWhiteSpace(endPoint))
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            // message stays null when every check passes, and after a canceled login.
            message = null;
            if (!mServerConnectionService.IsServerEnabled)
            {
                message = "Robot Manager server is not enabled.";
                mLogger.LogInformation<RobotManagerAIService>(RuntimeLoggerConsts.AI, message);
                if (showMessage)
                {
                    mMessageService.ShowMessage(message);
                }
                return false;
            }

            // Connect runs only when not already connected. It sets message when a single
            // unprompted attempt fails, but leaves it null when the user cancels the dialog.
            if (!mServerConnectionService.IsConnected && !Connect(out message))
            {
                return false;
            }

            // Checked only after connecting, since Connect asks for endpoints to be refreshed. By
            // default this lookup also asks for a refresh when the name is not found.
            if (!IsEndpointSupported(endPoint))
            {
                message = "AI Assistant is not supported on this server.";
                mLogger.LogInformation<RobotManagerAIService>(RuntimeLoggerConsts.AI, message);
                if (showMessage)
                {
                    mMessageService.ShowMessage(message);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Constructs AI End Point URL
        /// </summary>
        /// <param name="endPoint">Name of the AI end point</param>
        /// <returns>Full url for AI end point</returns>
        public virtual string GetAICompletionUrl(string endPoint)
        {
            if (string.IsNullOrWhiteSpace(endPoint))
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            // serverItem may be null. The null-conditional then passes a null base URL on to both
            // calls rather than failing here.
            ServerConfigurationItem serverItem = mServerConnectionService.GetServerConfigurationItem(ServerType.RobotManager);
            string urlPath = mRobotManagerEndpointsService.GetEndpoint(serverItem?.BaseUrl, endPoint, true);            
            return RESTClient.UrlCombine(serverItem?.BaseUrl, urlPath);
        }

        /// <summary>
        /// Checks if AI is supported by checking if AI end point is available in robot manager endpoints
        /// </summary>
        /// <param name="endPoint">Name of the AI end point</param>
        /// <returns>True if AI is enabled on the server</returns>
        public bool IsEndpointSupported(string endPoint, bool refreshIfNotFound = true)
        {
            if (string.IsNullOrWhiteSpace(endPoint))
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            // Looks the endpoint up against ServerUrl, while GetAICompletionUrl builds from the
            // BaseUrl of the RobotManager configuration item.
            return mRobotManagerEndpointsService.HasEndPoint(mServerConnectionService.ServerUrl, endPoint, refreshIfNotFound);
        }

        /// <summary>
        /// Gets Authenticated HttpClient
        /// </summary>
        /// <returns>Authenticated HttpClient</returns>
        public virtual HttpClient GetAIClient()
        {
            // Any failure to create the client is logged and turned into null, so callers must
            // check the result.
            try
            {
                return mServerConnectionService.GetAuthenticatedHttpClient(out _);
            }
            catch (Exception ex)
            {
                mLogger.LogError<RobotManagerAIService>(RuntimeLoggerConsts.AI, ex, "Error while creating authenticated Robot Manager client.");
                return null;
            }
        }

        #endregion

        #region Protected and internal methods

        /// <summary>
        /// Connects to server if required user is prompted to provide credentials
        /// </summary>
        /// <param name="message">Stores message of error</param>
        /// <returns>True if connected to server, false if operation was canceled</returns>
        protected internal bool Connect(out string message)
        {
            message = null;

            // The dialog service is resolved only for basic authentication; other schemes always
            // take the single-attempt path below.
            ICredentialDialogService credentialDialogService = null;
            if (mServerConnectionService.IsBasicAuthentication)
            {
                credentialDialogService = ((IServiceProvider)mDiProvider).GetService<ICredentialDialogService>(false);
            }

            if (credentialDialogService == null)
            {
                // With no dialog, this single attempt decides the result, and message is set only
                // when it fails.
                var connected = mServerConnectionService.Connect(refreshEndpoints: true, throwException: ExceptionNotificationType.All, ignoreConnectionStatus: true);
                if (!connected)
                {
                    message = "Failed to connect to server.";
                    mLogger.LogInformation<RobotManagerAIService>(RuntimeLoggerConsts.AI, message);
                }

                return connected;
            }

            var authService = ((IServiceProvider)mDiProvider).GetService<IAuthenticationService>(false);
            // The current user name prefills the first dialog. After each attempt it is replaced
            // by the name just typed.
            var previousUserName = authService?.UserName;
            while (true)
            {
                bool toContinue = false;
                string userName = null;
                System.Security.SecureString password = null;
                // The dialog runs through the UI thread invoker. The locals captured by the lambda
                // carry its choice, user name and password back to this method.
                mUiThreadInvoker.Invoke(new Action(() =>
                {
                    toContinue = credentialDialogService.ShowCredentialDialog(previousUserName, null, out userName, out password);
                }));

                // Cancel ends the method with false and leaves message null.
                if (!toContinue)
                {
                    mLogger.LogInformation<RobotManagerAIService>(RuntimeLoggerConsts.AI, "Authentication canceled.");
                    return false;
                }

                // Credentials are stored before each attempt. A failed attempt loops back to the
                // dialog, prefilled with the name just tried.
                mServerConnectionService.SetServerCredentials(userName, password);
                previousUserName = userName;
                var result = mServerConnectionService.Connect(refreshEndpoints: true, throwException: ExceptionNotificationType.All, ignoreConnectionStatus: true);
                if (result)
                {
                    break;
                }
                // There is no retry limit; the loop ends only on a successful connection or a
                // cancel.
                mLogger.LogInformation<RobotManagerAIService>(RuntimeLoggerConsts.AI, "Failed to authenticate.");
            }

            // The authentication service's user name is updated only after success, to the name
            // that connected.
            if (authService != null)
            {
                authService.UserName = previousUserName;
            }

            return true;
        }

        #endregion
    }
}
