/*
 * Fetches data from a server over HTTP for subclasses that supply the server and proxy URLs. Every
 * call builds a fresh WebClientEx, appends the action to the server URL and turns the body into T
 * by type: string as is, byte[] as raw bytes, a Stream type by copying into a new instance, and
 * anything else by JSON deserialization. Single requests go through the synchronous
 * GetServerResponseWithHeaders; batches start one async request per action and block on them
 * through AsyncHelper.RunSync with a shared cancellation token that Dispose cancels. Request
 * failures are logged and come back as null data instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torrovio.Updater.Utils;

namespace Torrovio.Updater.Client
{
    public abstract class ResponseProvider : IResponseProvider, IDisposable
    {
        /// <summary>
        /// Buffer size in bytes used when copying a response into a Stream result.
        /// </summary>
        private const int COPY_BUFFER_SIZE = 80000;
        private readonly bool mSecure;
        /// <summary>
        /// Shared by every batch request; batch calls read its Token, so they must not run after
        /// Dispose has set it to null.
        /// </summary>
        private CancellationTokenSource mToken = new CancellationTokenSource();

        public ResponseProvider(bool secure)
        {
            this.mSecure = secure;
        }

        public void Dispose()
        {
            if (mToken != null)
            {
                mToken.Cancel();
                mToken.Dispose();
                mToken = null;
            }
        }

        /// <summary>
        /// Subclasses override both URL methods; the base versions throw, which the request methods
        /// catch, log and turn into a null result.
        /// </summary>
        public virtual string GetServerUrl()
        {
            throw new NotImplementedException();
        }

        public virtual string GetProxyUrl()
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// An empty action throws ArgumentNullException just like a null one; any failure after
        /// that returns null rather than throwing.
        /// </summary>
        public T GetServerResponse<T>(string action, bool compression = false) where T : class
        {
            if (string.IsNullOrEmpty(action))
                throw new ArgumentNullException(nameof(action));

            string dummy;
            return this.GetServerResponseWithHeaders<T>(action, compression, null, null, null, out dummy);
        }

        public T GetServerResponseWithRequestHeader<T>(string action, bool compression, string header, string value)
            where T : class
        {
            if (string.IsNullOrEmpty(action))
                throw new ArgumentNullException(nameof(action));

            string dummy;
            return this.GetServerResponseWithHeaders<T>(action, compression, header, value, null, out dummy);
        }

        public IEnumerable<ResponseResult<T>> GetServerResponsesWithRequestHeader<T>(IEnumerable<string> actions,
            bool compression, string header,
            string value) where T : class
        {
            if (actions == null || actions.Count() == 0)
                throw new ArgumentNullException(nameof(actions));

            try
            {
                // Blocks until every request ends; the results come back in the order of actions,
                // and each failed action yields an entry with null Data rather than failing the
                // batch. Cancelling the token, as Dispose does, makes the call return null.
                return AsyncHelper.RunSync(
                    () => this.GetServerResponsesWithRequestHeaderAsync<T>(actions, compression, header, value),
                    mToken.Token);
            }
            catch (Exception ex)
            {
                if (ex is TaskCanceledException || ex?.InnerException is TaskCanceledException)
                    return null;
                else
                    throw;
            }
        }

        /// <summary>
        /// The out value stays null when the request fails or the header is missing.
        /// </summary>
        public T GetServerResponseWithResponseHeader<T>(string action, bool compression, string header,
            out string value)
            where T : class
        {
            if (string.IsNullOrEmpty(action))
                throw new ArgumentNullException(nameof(action));

            return this.GetServerResponseWithHeaders<T>(action, compression, null, null, header, out value);
        }

        /// <summary>
        /// The action is appended without a separator, so a server URL ending in 'api/' and the
        /// action 'items' give 'api/items'; the slash must be in one of them. An empty server URL
        /// throws, which the callers log.
        /// </summary>
        private string GetServerActionUrl(string action)
        {
            var server_url = this.GetServerUrl();
            if (string.IsNullOrEmpty(server_url))
                throw new ApplicationException($"Cannot execute action '{action}'. Server address is not configured");

            return server_url + action;
        }

        private void LogException(string action, Exception ex)
        {
            // With debug logging on, web errors are logged with the full exception; otherwise only
            // the message and the inner exception's message are kept.
            if (ex is WebException)
            {
                var web_ex = (WebException) ex;
                // for debug logs include full stack trace
                if (Logger.IsDebugEnabled)
                {
                    Logger.Error($"Action '{action}' request status {web_ex.Status} - {web_ex.Message}", web_ex);
                    return;
                }

                string info = web_ex.Message;
                if (web_ex.InnerException != null)
                {
                    info += " - " + web_ex.InnerException.Message;
                }

                Logger.Error($"Action '{action}' request status {web_ex.Status} - {info}");
            }
            else
                Logger.Error($"Error executing '{action}' request: {ex.Message}", ex);
        }

        private T GetServerResponseWithHeaders<T>(string action, bool compression, string requestHeader,
            string requestValue,
            string responseHeader, out string responseValue) where T : class
        {
            responseValue = null;

            try
            {
                // Each call gets its own client, disposed when the method returns.
                using var client = new WebClientEx(this.mSecure, compression);
                var proxy_url = this.GetProxyUrl();
                if (!string.IsNullOrWhiteSpace(proxy_url))
                {
                    var proxy = new WebProxy(proxy_url);
                    client.Proxy = proxy;
                }

                if (!string.IsNullOrEmpty(requestHeader) && !string.IsNullOrEmpty(requestValue))
                {
                    client.Headers.Add(requestHeader, requestValue);
                }

                var server_action = this.GetServerActionUrl(action);
                T data;
                if (typeof(T) == typeof(string))
                {
                    data = client.DownloadString(server_action) as T;
                }
                else if (typeof(T) == typeof(byte[]))
                {
                    data = client.DownloadData(server_action) as T;
                }
                else if (typeof(Stream).IsAssignableFrom(typeof(T)))
                {
                    using var stream = client.OpenRead(server_action);
                    // T must be a concrete stream with a public parameterless constructor, such as
                    // MemoryStream; otherwise CreateInstance throws and the call yields null.
                    // After the copy the returned stream is positioned at its end, so readers must
                    // seek back first.
                    var data_stream = Activator.CreateInstance(typeof(T)) as Stream;
                    stream.CopyTo(data_stream, COPY_BUFFER_SIZE);
                    data = data_stream as T;
                }
                else
                {
                    var str = client.DownloadString(server_action);
                    // An empty body gives null instead of being passed to the JSON deserializer.
                    if (!string.IsNullOrEmpty(str))
                    {
                        data = JsonConvert.DeserializeObject<T>(str);
                    }
                    else
                        data = null;
                }

                if (!string.IsNullOrEmpty(responseHeader))
                {
                    // Response headers are read only after the download, when the client holds the
                    // last response.
                    responseValue = client.ResponseHeaders?.Get(responseHeader);
                }

                return data;
            }
            catch (Exception ex)
            {
                // HTTP error statuses, timeouts and bad JSON all end here, so a null result cannot
                // be told apart from an empty body.
                this.LogException(action, ex);
                return null;
            }
        }

        /// <summary>
        /// Async counterpart used for batches: it never throws, returning a ResponseResult whose
        /// Data is null on failure and whose HeaderValue is set only when a response header name is
        /// given.
        /// </summary>
        private async Task<ResponseResult<T>> GetServerResponseWithHeadersAsync<T>(string action, bool compression,
            string requestHeader,
            string requestValue,
            string responseHeader) where T : class

        {
            var response = new ResponseResult<T>();
            try
            {
                using var client = new WebClientEx(this.mSecure, compression);
                var proxy_url = this.GetProxyUrl();
                if (!string.IsNullOrWhiteSpace(proxy_url))
                {
                    var proxy = new WebProxy(proxy_url);
                    client.Proxy = proxy;
                }

                if (!string.IsNullOrEmpty(requestHeader) && !string.IsNullOrEmpty(requestValue))
                {
                    client.Headers.Add(requestHeader, requestValue);
                }

                var server_action = this.GetServerActionUrl(action);

                // Cancelling the shared token aborts this client's download through CancelAsync,
                // and the resulting exception is logged below; disposing reg unhooks the callback
                // once the request ends.
                using var reg = this.mToken.Token.Register(() =>
                {
                    client.CancelAsync();
                    Logger.Debug($"Action '{action}' request has been canceled");
                });
                T data;
                if (typeof(T) == typeof(string))
                {
                    var str = await client.DownloadStringTaskAsync(server_action).ConfigureAwait(false);
                    data = str as T;
                }
                else if (typeof(T) == typeof(byte[]))
                {
                    var buffer = await client.DownloadDataTaskAsync(server_action).ConfigureAwait(false);
                    data = buffer as T;
                }
                else if (typeof(Stream).IsAssignableFrom(typeof(T)))
                {
                    using var stream = await client.OpenReadTaskAsync(server_action).ConfigureAwait(false);
                    var data_stream = Activator.CreateInstance(typeof(T)) as Stream;
                    // The copy also observes the shared token, so a cancel stops a long stream
                    // copy too.
                    await stream.CopyToAsync(data_stream, COPY_BUFFER_SIZE, this.mToken.Token).ConfigureAwait(false);
                    data = data_stream as T;
                }
                else
                {
                    var str = await client.DownloadStringTaskAsync(server_action).ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(str))
                    {
                        data = JsonConvert.DeserializeObject<T>(str);
                    }
                    else
                        data = null;
                }

                response.Data = data;

                // set response header value, if needed
                if (!string.IsNullOrEmpty(responseHeader))
                {
                    response.HeaderValue = client.ResponseHeaders?.Get(responseHeader);
                }
            }
            catch (Exception ex)
            {
                this.LogException(action, ex);
                response.Data = null;
            }

            return response;
        }

        private async Task<IEnumerable<ResponseResult<T>>> GetServerResponsesWithRequestHeaderAsync<T>(
            IEnumerable<string> actions, bool compression,
            string header,
            string value) where T : class
        {
            if (actions == null || actions.Count() == 0)
                throw new ArgumentNullException(nameof(actions));

            // Select is lazy; Task.WhenAll enumerates it, starting every request at once, and
            // returns the results in the order of actions.
            var tasks = actions.Select(action =>
                this.GetServerResponseWithHeadersAsync<T>(action, compression, header, value, null));

            return await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        /// <summary>
        /// WebClient that applies fixed timeouts, protocol settings, certificate checking and
        /// optional compression to every request it makes.
        /// </summary>
        private class WebClientEx : WebClient
        {
            private readonly bool mSecure;
            private readonly bool mCompression;
            private const int DEFAULT_TIMEOUT_MINS = 10;
            private const int READ_TIMEOUT_MINS = 3;

            public HttpStatusCode StatusCode { get; private set; } = HttpStatusCode.OK;
            
            private WebClientEx()
            {
                ServicePointManager.DefaultConnectionLimit = 100;
            }

            public WebClientEx(bool secure, bool compression)
            {
                this.mSecure = secure;
                this.mCompression = compression;
                try
                {
                    // Sets the process-wide TLS choice to 1.0, 1.1 and 1.2 on every construction;
                    // if the platform rejects it, the previous setting stays.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 |
                                                           SecurityProtocolType.Tls12;
                }
                catch
                {
                }
            }

            protected override WebRequest GetWebRequest(Uri uri)
            {
                var req = (HttpWebRequest) base.GetWebRequest(uri);
                // Keep-alive off and HTTP/1.0 make each request use its own connection. The whole
                // request may take 10 minutes (600000 ms) and each read or write 3 minutes (180000
                // ms).
                req.KeepAlive = false;
                req.ProtocolVersion = HttpVersion.Version10;
                req.Timeout = (int) TimeSpan.FromMinutes(DEFAULT_TIMEOUT_MINS).TotalMilliseconds;
                req.ReadWriteTimeout = (int) TimeSpan.FromMinutes(READ_TIMEOUT_MINS).TotalMilliseconds;
                req.MediaType = "application/json";
                // The user agent is 'Updater/' plus this assembly's four-part version.
                req.UserAgent = "Updater/" + this.GetType().Assembly.GetName().Version.ToString();

                if (this.mSecure)
                {
                    // When secure, a certificate is accepted only if the SSL policy reports no
                    // errors at all; without secure no callback is added.
                    req.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
                }

                if (this.mCompression)
                {
                    // Asks for gzip or deflate and decompresses the body automatically before it
                    // is read as text, bytes or stream.
                    req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    req.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                }

                return req;
            }

            protected override WebResponse GetWebResponse(WebRequest request,
                IAsyncResult result)
            {
                var response = base.GetWebResponse(request, result);

                if (response is HttpWebResponse httpWebResponse)
                {
                    this.StatusCode = httpWebResponse.StatusCode;
                }

                return response;
            }
        }
    }
}
