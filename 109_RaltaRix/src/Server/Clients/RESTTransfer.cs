/*
 * Uploads a package and optional configuration files as one multipart/form-data POST and returns
 * the buffered response through RESTClient.ReadResponse. The public entry point calls the internal
 * upload once when default credentials are off. Otherwise it makes up to three attempts, sleeping
 * between them, as long as IsRetryableException accepts each failure. Every attempt builds its own
 * handler, client and form content, so nothing from a failed attempt is reused. Timeout and
 * keep-alive come from static fields that Initialize overwrites for every later upload.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using RaltaRix.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Server.Clients
{
    [Guid("DCC0E918-2466-40D2-9D37-3D1DE1D84C61")]
    public static class RESTTransfer
    {
        #region Attributes
        /// <summary>
        /// Member field to store the UPLOAD_TIMEOUT
        /// </summary>
        private static int mUploadTimeout = UPLOAD_TIMEOUT_DEFAULT;

        /// <summary>
        /// Member field to store the UPLOAD_READ_WRITE_TIMEOUT
        /// </summary>
        private static int mUploadReadWriteTimeout = UPLOAD_READ_WRITE_TIMEOUT_DEFAULT;

        /// <summary>
        /// Member field to store the UPLOAD_KEEP_ALIVE
        /// </summary>
        private static bool mUploadKeepAlive = UPLOAD_KEEP_ALIVE_DEFAULT;

        /// <summary>
        /// The Default value of UPLOAD_TIMEOUT. 
        /// A value of -1 is used to indicate an infinite time-out period.
        /// </summary>
        private const int UPLOAD_TIMEOUT_DEFAULT = 100000; // 100 seconds

        /// <summary>
        ///  Default value of UPLOAD_READ_WRITE_TIMEOUT.
        ///  A value of -1 is used to indicate an infinite time-out period.
        /// </summary>
        private const int UPLOAD_READ_WRITE_TIMEOUT_DEFAULT = 300000; // 300 seconds

        /// <summary>
        /// Default value of UPLOAD_KEEP_ALIVE
        /// </summary>
        private const bool UPLOAD_KEEP_ALIVE_DEFAULT = false;
        /// <summary>
        /// Prefix of the multipart boundary; ExecuteUploadRequestInternal appends the current tick
        /// count in hex.
        /// </summary>
        private const string HYPHEN_WALL = "---------------------------";

        private const string DISABLE_DEFAULT_PROXY_VALUE = "none";

        // Retry configuration constants
        private const int MAX_RETRY_ATTEMPTS = 3;
        private const int RETRY_DELAY_MS = 2000; // 2 seconds

        #endregion

        /// <summary>
        /// Initializes the RESTTransfer with the supplied parameters
        /// </summary>
        /// <param name="webRequestTimeout">The UPLOAD_TIMEOUT value in milliseconds.</param>
        /// <param name="webRequestReadWriteTimeout">The UPLOAD_READ_WRITE_TIMEOUT value in milliseconds.</param>
        /// <param name="keepAlive">The UPLOAD_KEEP_ALIVE value; set to true to keep connection alive; otherwise false.</param>
        public static void Initialize(int webRequestTimeout, int webRequestReadWriteTimeout, bool keepAlive)
        {
            mUploadReadWriteTimeout = webRequestReadWriteTimeout;
            mUploadTimeout = webRequestTimeout;
            mUploadKeepAlive = keepAlive;
        }

        /// <summary>
        /// Overloaded method to handle with and without windows authentication
        /// This method is used for upload from Designer to Package server for multipart/form-data 
        /// </summary>
        /// <param name="url">The address to upload to</param>
        /// <param name="proxyUri">The configured proxy to use</param>
        /// <param name="acceptType">The Content-Type to be accepted by the response.</param>
        /// <param name="packageFileParamName">The parameter name for the packaged file content.</param>
        /// <param name="packageFileName">The file name of the packaged content.</param>
        /// <param name="packageBinary">The actual content of the packaged file to be uploaded.</param>
        /// <param name="configFileParamName">The parameter name for the configuration files.</param>
        /// <param name="configFileExtension">The file name of the configuration files.</param>
        /// <param name="configFiles">Actual configuration files.</param>
        /// <param name="headers">Headers to be appended to the request</param>
        /// <param name="useDefaultCredentials">Determines whether to use default(e.g. Windows Auth) credentials</param>
        /// <returns>The raw server response</returns>
        public static IHttpWebResponse ExecuteUploadRequestToPackageServer(
            string url,
            Uri proxyUri,
            string acceptType,
            string packageFileParamName,
            string packageFileName,
            byte[] packageBinary,
            string configFileParamName,
            string configFileExtension,
            NameValueCollection configFiles,
            CustomHeaders headers,
            bool useDefaultCredentials)
        {
            // Without default credentials no retry is needed
            if (!useDefaultCredentials)
            {
                // The result is returned directly, so any exception reaches the caller after a
                // single attempt.
                return ExecuteUploadRequestInternal(
                    url, proxyUri, acceptType,
                    packageFileParamName, packageFileName, packageBinary,
                    configFileParamName, configFileExtension, configFiles,
                    headers, useDefaultCredentials);
            }

            // Kerberos path with retry
            Exception lastException = null;

            // Attempts are numbered from 1 to MAX_RETRY_ATTEMPTS, and the attempt number drives
            // both the log text and the backoff length.
            for (int attempt = 1; attempt <= MAX_RETRY_ATTEMPTS; attempt++)
            {
                // Only exceptions are retried. An HTTP error status such as 500 comes back as an
                // ordinary response and is returned at once.
                try
                {
                    Diagnostic.TraceInfo($"REST Upload Request (Kerberos) - Attempt {attempt} of {MAX_RETRY_ATTEMPTS}");

                    // Recreate handler and client INSIDE retry to avoid using disposed objects
                    return ExecuteUploadRequestInternal(
                        url, proxyUri, acceptType,
                        packageFileParamName, packageFileName, packageBinary,
                        configFileParamName, configFileExtension, configFiles,
                        headers, useDefaultCredentials);
                }
                catch (Exception ex) when (IsRetryableException(ex))
                {
                    // Exceptions the filter rejects are not caught and leave on the first failure
                    // without any wait; accepted ones are kept so the final throw can report the
                    // latest.
                    lastException = ex;
                    Diagnostic.TraceWarning($"REST Upload Request (Kerberos) - Attempt {attempt} failed with retryable exception: {ex.Message}");

                    // No wait follows the last attempt. The wait is RETRY_DELAY_MS * attempt * 2,
                    // so 2000*1*2 = 4000 ms after the first failure and 2000*2*2 = 8000 ms after
                    // the second, and Thread.Sleep blocks the calling thread for that time.
                    if (attempt < MAX_RETRY_ATTEMPTS)
                    {
                        // Increasing backoff: 4s, 8s
                        int delayMs = RETRY_DELAY_MS * attempt * 2;
                        Diagnostic.TraceInfo($"REST Upload Request (Kerberos) - Waiting {delayMs}ms before retry");
                        Thread.Sleep(delayMs);
                        // Do NOT reset anything - each iteration creates fresh handler/client
                    }
                }
            }

            // All retries exhausted - throw the last exception
            Diagnostic.TraceError($"REST Upload Request (Kerberos) - All {MAX_RETRY_ATTEMPTS} attempts failed. Throwing last exception.");
            // Rethrows the exception kept from the final failed attempt.
            throw lastException ?? new Exception("Kerberos upload failed after all retry attempts");
        }

        /// <summary>
        /// Internal method that performs the actual HTTP upload request.
        /// Creates a fresh HttpClientHandler and HttpClient for each call to avoid
        /// connection reuse issues during retry scenarios.
        /// </summary>
        private static IHttpWebResponse ExecuteUploadRequestInternal(
            string url,
            Uri proxyUri,
            string acceptType,
            string packageFileParamName,
            string packageFileName,
            byte[] packageBinary,
            string configFileParamName,
            string configFileExtension,
            NameValueCollection configFiles,
            CustomHeaders headers,
            bool useDefaultCredentials)
        {
            // The boundary is 27 hyphens followed by the current local tick count in lowercase
            // hex; a tick count of 255 would give the suffix ff.
            string boundaryText = HYPHEN_WALL + DateTime.Now.Ticks.ToString("x");

            // A malformed url throws UriFormatException, which IsRetryableException rejects, so it
            // is never retried.
            var uri = new Uri(url);

            // Create a completely new HttpClientHandler for each request
            // This ensures fresh connections and prevents reusing closed/disposed connections
            var handler = new HttpClientHandler()
            {
                UseDefaultCredentials = useDefaultCredentials
            };

            // Same proxy rules as RESTClient.GetHttpClient: null keeps the default, none disables
            // the proxy, and anything else becomes an explicit proxy using default credentials.
            if (proxyUri != null)
            {
                if (DISABLE_DEFAULT_PROXY_VALUE.Equals(proxyUri.OriginalString, StringComparison.OrdinalIgnoreCase))
                {
                    handler.UseProxy = false;
                }
                else
                {
                    handler.Proxy = new WebProxy(proxyUri)
                    {
                        UseDefaultCredentials = true,
                    };
                    handler.UseProxy = true;
                }
            }

            // Apply any httpHandler rules from the connectionManager
            var customHandler = RaltaRixServerHelper.ConnectionManagerService.GetCustomHttpHandler(handler);

            // Disposing the client also disposes the handler passed to it, so a new pair is built
            // on every attempt.
            using (var httpClient = new HttpClient(customHandler.Handler))
            {
                // Use longer timeout for Kerberos auth
                int timeout = useDefaultCredentials && mUploadTimeout > 0 ? mUploadTimeout * 2 : mUploadTimeout;
                // With default credentials the timeout is doubled, so 100000 ms becomes 200000 ms
                // by default. The > 0 check keeps -1 unchanged, so it still means an infinite
                // timeout rather than becoming -2.
                httpClient.Timeout = TimeSpan.FromMilliseconds(timeout);
                // Unless keep-alive is turned on through Initialize, each request asks for the
                // connection to be closed.
                httpClient.DefaultRequestHeaders.ConnectionClose = !mUploadKeepAlive;
                // MediaTypeWithQualityHeaderValue throws for a null or malformed acceptType, and
                // that exception is not one the retry accepts.
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(acceptType));

                if (headers != null)
                {
                    // Headers are added without validation, and any the client rejects are skipped
                    // silently.
                    headers.ForEach(h => httpClient.DefaultRequestHeaders.TryAddWithoutValidation(h.Key, h.Value));
                }

                HttpResponseMessage response;
                // The form content is disposed as soon as the POST completes; the response does
                // not depend on it and is read afterwards.
                using (var formData = new MultipartFormDataContent(boundaryText))
                {
                    // A null packageBinary makes ByteArrayContent throw ArgumentNullException,
                    // which is not retried.
                    var contentPackaged = new ByteArrayContent(packageBinary);
                    // Name and FileName are wrapped in quotes here, so the parameter package and
                    // the file p.zip are sent as name="package" and filename="p.zip".
                    contentPackaged.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "\"" + packageFileParamName + "\"",
                        FileName = "\"" + packageFileName + "\""
                    };
                    formData.Add(contentPackaged);

                    // Optional configuration files
                    if (configFiles != null)
                    {
                        // Every entry is sent under the same configFileParamName, with the key
                        // plus configFileExtension as its file name; the key app with the
                        // extension .config gives app.config. The value is the file's text, sent
                        // as UTF-8 bytes.
                        foreach (string filePrefix in configFiles.Keys)
                        {
                            var configFileName = filePrefix + configFileExtension;
                            var configFileBinary = Encoding.UTF8.GetBytes(configFiles[filePrefix]);

                            var contentConfigFile = new ByteArrayContent(configFileBinary);
                            contentConfigFile.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                            {
                                Name = "\"" + configFileParamName + "\"",
                                FileName = "\"" + configFileName + "\""
                            };
                            formData.Add(contentConfigFile);
                        }
                    }

                    // Execute the request
                    var task = httpClient.PostAsync(uri, formData);
                    // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                    // AggregateException, so IsRetryableException sees HttpRequestException or
                    // TaskCanceledException directly.
                    response = task.ConfigureAwait(false).GetAwaiter().GetResult();
                }

                // ReadResponse buffers the body and disposes the message while the client is still
                // alive, so the result stays readable after the using block disposes the client.
                return RESTClient.ReadResponse(response);
            }
        }

        /// <summary>
        /// Helper to determine if an exception is retryable.
        /// Uses specific exception types instead of string matching for reliability.
        /// </summary>
        /// <param name="ex">The exception to evaluate</param>
        /// <returns>True if the exception is a known transient/retryable exception type</returns>
        private static bool IsRetryableException(Exception ex)
        {
            // Unwrap AggregateException to get the inner exception (e.g., from .Result causes AggregateException)
            if (ex is AggregateException aggEx)
            {
                // An AggregateException, which can come from the blocking .Result inside
                // ReadResponse, is published in full. It is then replaced by its innermost
                // exception, which the checks below examine.
                Diagnostic.TraceInfo("REST AggregateException occurred");
                Diagnostic.PublishException(ex);
                ex = aggEx.GetBaseException();
            }

            // Socket exceptions with transient connection error codes
            if (ex is SocketException socketEx)
            {
                Diagnostic.TraceInfo($"REST SocketException : {socketEx.SocketErrorCode}");
                // Only aborted, reset, timed-out and unreachable-network socket errors are
                // retried; a SocketException with any other code, such as connection refused, is
                // not.
                return socketEx.SocketErrorCode == SocketError.ConnectionAborted ||
                       socketEx.SocketErrorCode == SocketError.ConnectionReset ||
                       socketEx.SocketErrorCode == SocketError.TimedOut ||
                       socketEx.SocketErrorCode == SocketError.NetworkUnreachable;
            }

            // HttpRequestException includes: connection reset, stream closed, console input error (port issue)
            if (ex is HttpRequestException)
            {
                // Every HttpRequestException is retried whatever its cause, including one wrapping
                // a socket error that the branch above would reject, because it is not unwrapped.
                return true;
            }

            // Task cancellation (timeout)
            if (ex is TaskCanceledException)
            {
                // HttpClient reports an elapsed Timeout as a TaskCanceledException, so a timed-out
                // attempt is retried.
                return true;
            }

            // SSL/TLS transient failures
            if (ex is AuthenticationException)
            {
                // TLS handshake failures that surface directly as AuthenticationException are
                // retried.
                return true;
            }

            // Not a retryable exception type
            return false;
        }

    }
}
