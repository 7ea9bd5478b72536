/*
 * Base for per-server REST wrappers. It caches a server's enabled flag, base URL and proxy, and
 * routes every call through one path that checks connectivity, refreshes the active session, adds
 * the authenticated header and logs the response. Only RobotManager is handled; other server types
 * throw when a call is made. Subclasses call the protected InvokeServiceCallWithAuthHeader
 * overloads and can use ValidateResponse to check for an expected status.
 */
using System;
using System.Security.Principal;
using Torrovio.RaltaRix;
using Newtonsoft.Json;
using Torrovio.RaltaRix.Configuration;
using RaltaRix.Configuration;
using RaltaRix.Diagnostics;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;
using RaltaRix.Utils;

namespace RaltaRix.Server.Client.Services
{
    public abstract class WebServiceBase 
    {
        /// <summary>
        /// Null until RefreshServerUrl receives a value, which keeps CanConnect false.
        /// </summary>
        protected ServerType? mServer;
        protected string mFormattedBaseUrl;
        protected Uri mProxyUri;
        protected bool mServerEnabled;

        protected WebServiceBase(ServerType? server)
        {
            RefreshServerUrl(server);
        }

        /// <summary>
        /// A null argument leaves the previous server and its settings unchanged; otherwise the
        /// enabled flag, base URL and proxy are all reloaded for the new server.
        /// </summary>
        public void RefreshServerUrl(ServerType? server)
        {
            if (!server.HasValue)
            {
                return;
            }

            mServer = server.Value;
            mServerEnabled = RaltaRixServerHelper.IsServerEnabled(mServer.Value);
            mFormattedBaseUrl = RaltaRixServerHelper.GetServerBaseUrl(mServer.Value);
            mProxyUri = RaltaRixServerHelper.GetServerProxyUri(mServer.Value);
        }

        /// <summary>
        /// True only when the connection manager exists, the process was not started by studio, a
        /// server is set and enabled, and a base URL is known.
        /// </summary>
        public bool CanConnect =>
            RaltaRixServerHelper.ConnectionManagerService != null
            && !RaltaRixServerHelper.StartedByStudio 
            && mServer.HasValue 
            && mServerEnabled 
            && !string.IsNullOrEmpty(mFormattedBaseUrl);

        /// <summary>
        /// Uses the cached base URL and sends no extra headers.
        /// </summary>
        protected virtual IHttpWebResponse InvokeServiceCallWithAuthHeader(
            string urlPath, 
            string method, 
            string accept, 
            byte[] body = null, 
            string contentType = null)
        {
            return InvokeServiceCallWithAuthHeader(mFormattedBaseUrl, 
                urlPath, method, accept, body, contentType);
        }

        protected IHttpWebResponse InvokeServiceCallWithAuthHeader(string urlPath, string method, string accept, CustomHeaders headers, byte[] body = null, string contentType = null)
        {
            var response = InvokeServiceCall(mFormattedBaseUrl, urlPath, method, accept, headers, body, contentType);

            return response;
        }

        /// <summary>
        /// Lets a subclass target a different base URL while keeping the same authentication and
        /// server routing.
        /// </summary>
        protected IHttpWebResponse InvokeServiceCallWithAuthHeader(string baseUrl, string urlPath, string method, string accept, byte[] body = null, string contentType = null)
        {
            var response = InvokeServiceCall(baseUrl, urlPath, method, accept, null, body, contentType);

            return response;
        }

        private IHttpWebResponse InvokeServiceCall(string baseUrl, string urlPath, string method, string accept, CustomHeaders headers, byte[] body, string contentType)
        {
            // Joins the base URL and path, then dispatches on the server type set at construction
            // or at the last refresh.
            var fullUrl = RESTClient.UrlCombine(baseUrl, urlPath);

            switch (mServer)
            {
                case ServerType.RobotManager:
                    return InvokeServiceCallForRobotManager(fullUrl, method, accept, headers, body, contentType);
                default:
                    throw new ApplicationException($"Server {mServer} is not supported");
            }
        }

        private IHttpWebResponse InvokeServiceCallForRobotManager(
            string fullUrl,
            string method,
            string accept,
            CustomHeaders headers,
            byte[] body,
            string contentType)
        {
            if (headers == null)
            {
                headers = new CustomHeaders();
            }

            Diagnostic.TraceVerbose(TraceCategory.OSS, "Executing request: '" + fullUrl + "'.");

            // for authentication, all server calls need an authenticated header.
            EnsureAuthenticated();
            // The header is fetched only after EnsureAuthenticated has refreshed the session, so
            // it reflects the current token. It is added to any caller headers, such as
            // If-None-Match.
            headers.AddRange(RaltaRixServerHelper.ConnectionManagerService.GetAuthenticatedHeader());

            // Send request to Server
            var config = new HttpConfiguration(headers)
            {
                ProxyUri = mProxyUri,
                ContentType = contentType,
                Accept = accept,
                UseDefaultCredentials = RaltaRixServerHelper.AuthenticationType == AuthenticationType.Kerberos
            };
            
            // The configuration sends default credentials only under Kerberos authentication.
            // Every response is logged before being returned.
            var result = RESTClient.ExecuteRequest(fullUrl, method, body, config, true);
            
            LogWebResponse(fullUrl, result);

            return result;
        }
        
        /// <summary>
        /// Throws for a null response. A successful response with a different status returns false
        /// with an unexpected-status message; a failed response returns false with its error
        /// message and exception.
        /// </summary>
        protected virtual bool ValidateResponse(IHttpWebResponse response, System.Net.HttpStatusCode expectedStatus, out Exception exception, out string errorMessage)
        {
            exception = null;
            errorMessage = string.Empty;
            if (response == null)
            {
                throw new ApplicationException("Response is null");
            }

            if (response.Success)
            {
                if (response.StatusCode == expectedStatus)
                {
                    return true;
                }

                errorMessage = $"Unexpected StatusCode: {response.StatusCode}";
                return false;
            }

            errorMessage = response.GetErrorMessage();
            exception = response.Exception;
            return false;
        }

        /// <summary>
        /// Throws when CanConnect is false or the non-forced session refresh fails. mServer.Value
        /// is safe to read here because CanConnect requires a server.
        /// </summary>
        protected void EnsureAuthenticated()
        {
            if (!CanConnect)
            {
                var exception = new ServiceNotAvailableException(typeof(IConnectionManagerService));
                throw new ApplicationException("Trying to make a web service call despite connection manager service not initialized!", exception);
            }

            string error;
            if (!RaltaRixServerHelper.ConnectionManagerService.RefreshActiveSession(mServer.Value, ExceptionNotificationType.All, force: false, out error))
            {
                throw new ApplicationException($"No active session for server '{mServer}'. Reauthentication failed. Error: {error}");
            }
        }

        /// <summary>
        /// Logs success as verbose and failure as error, giving the status name and number (for
        /// example NotModified(304)), then any exception message and error text.
        /// </summary>
        protected void LogWebResponse(string url, IHttpWebResponse response)
        {
            if (response.Success)
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, $"Response received from server. Status code: '{response.StatusCode}({(int)response.StatusCode})'. Url: '{url}'.");
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"Error received from server. Status code: '{response.StatusCode}({(int)response.StatusCode})'. Url: '{url}'.");
            }

            if (response.Exception != null && !string.IsNullOrEmpty(response.Exception.Message))
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Exception: " + response.Exception.Message);
            }

            var error = response.GetErrorMessage();
            if (!string.IsNullOrEmpty(error))
            {
                Diagnostic.TraceError(TraceCategory.OSS, "Error: " + error);
            }
        }
    }
}
