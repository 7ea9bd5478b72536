/*
 * Static helpers for synchronous HTTP calls built on HttpClient. GetHttpClient turns an
 * HttpConfiguration into a configured client and its handler, passing the handler through the
 * connection manager's custom handler. ExecuteRequest turns the body into content, picks the
 * client call by method name, blocks on the result and wraps the reply in CustomHttpWebResponse,
 * which buffers status, headers and body so the client can then be disposed. The timeout and
 * keep-alive defaults are shared static state that Initialize overwrites for every later call.
 * BuildUrl, UrlCombine and CreateUri prepare addresses, and CreateUri lets the word none through
 * so that GetHttpClient can later turn the proxy off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http.Headers;
using System.IO;
using System.Net;
using RaltaRix.Diagnostics;
using System.Net.Http;
using RaltaRix.Utils.Extensions;
using System.Threading;

namespace RaltaRix.Server.Clients
{
    /// <summary>
    /// A rest client to make rest calls.
    /// </summary>
    public static class RESTClient
    {
        #region Attributes
        /// <summary>
        /// Characters that BuildUrl replaces with their percent-escaped form across the whole URL,
        /// query string included; a space becomes %20 and a plus sign %2B. The percent sign is not
        /// in the list, so sequences that are already escaped stay unchanged.
        /// </summary>
        private static readonly List<char> mEscapeCharactersInUri = new List<char>() { ' ', '$', '`', '"', '+', '@', '^', '~', '|' };

        /// <summary>
        /// Member field to store the WEB_REQUEST_TIMEOUT
        /// </summary>
        private static int mWebRequestTimeout = WEB_REQUEST_TIMEOUT_DEFAULT;

        /// <summary>
        /// Member field to store the WEB_REQUEST_READ_WRITE_TIMEOUT
        /// </summary>
        private static int mWebRequestReadWriteTimeout = WEB_REQUEST_READ_WRITE_TIMEOUT_DEFAULT;

        /// <summary>
        /// Member field to store the WEB_REQUEST_KEEP_ALIVE
        /// </summary>
        private static bool mWebRequestKeepAlive = WEB_REQUEST_KEEP_ALIVE_DEFAULT;

        /// <summary>
        /// The Default value of WEB_REQUEST_TIMEOUT. A value of -1 is used to indicate an infinite time-out period.
        /// </summary>
        private const int WEB_REQUEST_TIMEOUT_DEFAULT = 100000; // 100 seconds
      
        /// <summary>
        /// Default value of WEB_REQUEST_READ_WRITE_TIMEOUT. A value of -1 is used to indicate an infinite time-out period.
        /// </summary>
        private const int WEB_REQUEST_READ_WRITE_TIMEOUT_DEFAULT = 300000; // 300 seconds
      
        /// <summary>
        /// Default value of WEB_REQUEST_KEEP_ALIVE
        /// </summary>
        private const bool WEB_REQUEST_KEEP_ALIVE_DEFAULT = false;

        /// <summary>
        /// Proxy value, matched without regard to case, that means no proxy at all rather than an
        /// address; CreateUri returns it as a relative Uri so GetHttpClient can recognise it
        /// through OriginalString.
        /// </summary>
        private const string DISABLE_DEFAULT_PROXY_VALUE = "none";
        #endregion

        #region ContentTypes
        /// <summary>
        /// Media type strings for the Accept and ContentType settings of HttpConfiguration.
        /// </summary>
        public static class ContentTypes
        {
            public const string ALL = "*/*";
            public const string JSON = "application/json";
            public const string XML = "application/xml";
            public const string BIN = "application/octet-stream";
            public const string GZIP = "application/gzip";
            public const string FORM_URL_ENCODED = "application/x-www-form-urlencoded";
        }
        #endregion

        /// <summary>
        /// Initializes the RESTClient with the supplied parameters
        /// </summary>
        /// <param name="webRequestTimeout">The WEB_REQUEST_TIMEOUT value in milliseconds.</param>
        /// <param name="webRequestReadWriteTimeout">The WEB_REQUEST_READ_WRITE_TIMEOUT value in milliseconds.</param>
        /// <param name="keepAlive">The WEB_REQUEST_KEEP_ALIVE value; set to true to keep connections alive; otherwise false.</param>
        public static void Initialize(int webRequestTimeout, int webRequestReadWriteTimeout, bool keepAlive)
        {
            // Overwrites the shared static settings, so every client created afterwards in the
            // process uses these values.
            mWebRequestReadWriteTimeout = webRequestReadWriteTimeout;
            mWebRequestTimeout = webRequestTimeout;
            mWebRequestKeepAlive = keepAlive;
        }

        /// <summary>
        /// Builds a client from the configuration and hands back the handler through the out
        /// parameter, so the caller owns both and must dispose them, as ExecuteRequest does.
        /// Settings are applied to the handler before it goes to the connection manager, and the
        /// client is built on the Handler of the object the manager returns.
        /// </summary>
        public static HttpClient GetHttpClient(HttpConfiguration configuration, out HttpClientHandler handler)
        {
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            // Create handler
            handler = new HttpClientHandler();

            // Set proxy
            if (configuration.ProxyUri != null)
            {
                // A null ProxyUri leaves the handler's default proxy behaviour untouched. The
                // value none, compared case-insensitively on the original text, turns proxy use
                // off, and any other Uri becomes an explicit proxy.
                if (DISABLE_DEFAULT_PROXY_VALUE.Equals(configuration.ProxyUri.OriginalString, StringComparison.OrdinalIgnoreCase))
                {
                    handler.UseProxy = false;
                }
                else
                {
                    // The proxy authenticates with the process's default credentials whatever
                    // configuration.UseDefaultCredentials says; that setting is applied to the
                    // handler for the target server.
                    handler.Proxy = new WebProxy(configuration.ProxyUri)
                    {
                        UseDefaultCredentials = true,
                    };
                    handler.UseProxy = true;
                }
            }

            // Apply any httpHandler rules from the connectionManager
            if (configuration.AllowAutoRedirect.HasValue) handler.AllowAutoRedirect = configuration.AllowAutoRedirect.Value;            
            handler.UseDefaultCredentials = configuration.UseDefaultCredentials;
            var customHandler = RaltaRixServerHelper.ConnectionManagerService.GetCustomHttpHandler(handler);

            // A Timeout set on the configuration wins; otherwise the static default applies, which
            // is 100000 ms (100 seconds) unless Initialize changed it.
            var client = new HttpClient(customHandler.Handler)
            {
                Timeout = configuration.Timeout.HasValue ? configuration.Timeout.Value : TimeSpan.FromMilliseconds(mWebRequestTimeout)
            };
            client.DefaultRequestHeaders.ExpectContinue = false;    // doc says will save up to 1 second for every user in a shared service account in a multi user environment           
            client.DefaultRequestHeaders.ConnectionClose = !mWebRequestKeepAlive;       // Default is HTTP Keep-Alive, but we would like to close the connection after each post.

            if (!string.IsNullOrEmpty(configuration.Accept))
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(configuration.Accept));
            }

            if (configuration.Headers == null) return client;
            // Extra headers are added without validation, and TryAddWithoutValidation only returns
            // false when a header is rejected, so such a header is dropped silently.
            configuration.Headers.ForEach(h => client.DefaultRequestHeaders.TryAddWithoutValidation(h.Key, h.Value));
            return client;
        }

        /// <summary>
        /// Performs a http request
        /// </summary>
        /// <param name="url">The http location to execute the request</param>
        /// <param name="httpMethod">The method of the request</param>
        /// <param name="body">The (optional) body of the request</param>
        /// <param name="configuration">The configuration to execute the request</param>
        /// <returns>The HttpWebResponse</returns>
        public static IHttpWebResponse ExecuteRequest(string url, string httpMethod, object body, HttpConfiguration configuration, bool disposeResponse = true)
        {
            // Validate
            if (string.IsNullOrWhiteSpace(url)) throw new ArgumentNullException(nameof(url));
            if (string.IsNullOrWhiteSpace(httpMethod)) throw new ArgumentNullException(nameof(httpMethod));
            if (configuration == null) throw new ArgumentNullException(nameof(configuration));

            // Create Http Content
            HttpContent requestContent;
            // Only null, string and byte[] bodies are accepted. A string goes through
            // StringContent and a byte[] is sent unchanged, so text in another encoding must be
            // passed as bytes. Any other type throws before a client is created.
            switch (body)
            {
                case null: requestContent = null; break;
                case string stringBody: requestContent = new StringContent(stringBody); break;
                case byte[] byteArrayBody: requestContent = new ByteArrayContent(byteArrayBody); break;
                default: throw new ArgumentException($"Body type '{body.GetType()}' is not supported.");
            }

            // Set content type
            if (requestContent != null && !string.IsNullOrWhiteSpace(configuration.ContentType))
            {
                // Replaces the text/plain type that StringContent sets by default. With no
                // ContentType configured, a string body keeps that default and a byte[] body has
                // no content type.
                requestContent.Headers.ContentType = new MediaTypeHeaderValue(configuration.ContentType);
            }

            // Execute request
            using var client = GetHttpClient(configuration, out var handler);
            // The using declaration disposes the handler together with the client when the method
            // returns; by then CustomHttpWebResponse has already buffered the response body.
            using var clientHandler = handler;
            var uri = new Uri(url);
            HttpResponseMessage response;
            // Method names are matched case-insensitively, so get and GET behave alike. GET and
            // DELETE ignore any body built above, and HEAD, TRACE, OPTIONS and CONNECT are sent
            // with no content. Each call blocks on .Result, so transport failures arrive wrapped
            // in an AggregateException.
            switch (httpMethod.ToUpperInvariant())
            {
                case "GET": response = client.GetAsync(uri).Result; break;
                case "POST": response = client.PostAsync(uri, requestContent).Result; break;
                case "PUT": response = client.PutAsync(uri, requestContent).Result; break;
                case "DELETE": response = client.DeleteAsync(uri).Result; break;
                // PATCH is built as a request message so the content can be attached to it.
                case "PATCH": response = client.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), uri) { Content = requestContent }).Result; break;
                case "HEAD":
                case "TRACE":
                case "OPTIONS":
                case "CONNECT": response = client.SendAsync(new HttpRequestMessage(new HttpMethod(httpMethod), uri)).Result; break;
                default: throw new ArgumentException("Unsupported HTTP method '" + httpMethod + "'");
            }
            if (response == null) throw new ApplicationException("Received no HTTP response");

            // Return response
            return new CustomHttpWebResponse(response, disposeResponse);
        }

        /// <summary>
        /// Reads an http response
        /// </summary>
        /// <param name="response">The response to read</param>
        /// <returns>The processed response</returns>
        public static IHttpWebResponse ReadResponse(HttpResponseMessage response)
        {
            // Validate
            if (response == null) throw new ArgumentNullException(nameof(response));

            // Unlike ExecuteRequest, this always disposes the message after buffering it, because
            // it relies on the constructor's default.
            return new CustomHttpWebResponse(response);
        }

        /// <summary>
        /// Builds a URI for the Rest client to call
        /// </summary>
        /// <param name="baseUrl">The Base URL of the Address</param>
        /// <param name="urlPath">Url Path that contains path/to/WebServices</param>   
        /// <param name="queryParams">A collection of key value pairs of query parameters to append to the url</param>   
        /// <returns>The URI</returns>
        public static string BuildUrl(string baseUrl, string urlPath, Dictionary<string, string> queryParams = null)
        {
            string uriStr = UrlCombine(baseUrl, urlPath);
            if (queryParams != null) uriStr += queryParams.ToQueryString();
            var url = new StringBuilder(uriStr);
            // Escaping runs after the query string is appended, so a + or space inside a parameter
            // value is escaped too.
            mEscapeCharactersInUri.ForEach(c => url.Replace(c.ToString(), Uri.HexEscape(c)));
            return url.ToString();
        }

        /// <summary>
        /// Combines two uris ensuring a slash separate the uris.
        /// </summary>
        public static string UrlCombine(string uri1, string uri2)
        {
            uri1 = uri1.TrimEnd('/');
            uri2 = uri2.TrimStart('/');
            return uri1 + "/" + uri2;
        }

        /// <summary>
        /// Returns a valid, not escaped Uri, null on malformation
        /// </summary>
        public static Uri CreateUri(string uriString)
        {
            // Returns null both for blank input and for strings that are not well-formed absolute
            // URIs, the latter after logging an error, so callers must check for null.
            if (string.IsNullOrWhiteSpace(uriString)) return null;

            // Ignore the case that "none" is specified.  No need to display error.
            if (DISABLE_DEFAULT_PROXY_VALUE.Equals(uriString, StringComparison.OrdinalIgnoreCase)) return new Uri(DISABLE_DEFAULT_PROXY_VALUE, UriKind.Relative);
                
            if (!Uri.IsWellFormedUriString(uriString, UriKind.Absolute))
            {
                Diagnostic.TraceError(TraceCategory.OSS, "String is not a well formed Uri.  Value: '" + uriString + "'");
                return null;
            }
            return new Uri(uriString);
        }

        /// <summary>
        /// Returns the text as UTF-8 bytes; a null body throws ArgumentNullException.
        /// </summary>
        public static byte[] Encode(string body)
        {
            return Encoding.UTF8.GetBytes(body);
        }
        
        /// <summary>
        /// Custom http response that returns http response as well as some extra attributes (if they exist and are applicable).
        /// </summary>
        private class CustomHttpWebResponse : IHttpWebResponse
        {
            /// <summary>
            /// The response body, buffered once in the constructor. It stays null for the
            /// constructor that takes an exception, and Content and ByteArrayContent then return an
            /// empty stream and null.
            /// </summary>
            private readonly byte[] mContent;

            /// <summary>
            /// Default constructor
            /// </summary>
            public CustomHttpWebResponse(HttpResponseMessage response, bool disposeResponse = true)
            {
                if (response == null) throw new ArgumentNullException(nameof(response));
                ResponseMessage = response;
                ProcessHeaders(response.Headers);
                RequestUri = response.RequestMessage?.RequestUri;
                StatusCode = response.StatusCode;
                ContentType = response.Content.Headers.ContentType?.ToString();
                // The body is read fully and synchronously here, before the message may be
                // disposed, so the response stays readable after the client that produced it is
                // disposed.
                mContent = response.Content.ReadAsByteArrayAsync().Result;
                // 304 Not Modified counts as success alongside the 2xx codes that
                // IsSuccessStatusCode covers.
                Success = response.IsSuccessStatusCode || (response.StatusCode == HttpStatusCode.NotModified);
                // When disposeResponse is false, ResponseMessage stays usable and the caller
                // becomes responsible for disposing it.
                if (disposeResponse) response.Dispose();
            }

            /// <summary>
            /// Overloaded constructor for constructing a failure
            /// </summary>
            public CustomHttpWebResponse(HttpRequestException exception)
            {
                if (exception == null) throw new ArgumentNullException(nameof(exception));
                Success = false;
                // A status code of 0 tells GetErrorMessage to leave out the response code.
                StatusCode = default(HttpStatusCode); // on .NET Framework the exception carries no status code
                Exception = exception;
            }

            public CustomHeaders Headers { get; } = new CustomHeaders();
            public HttpResponseMessage ResponseMessage { get; }
            public bool Success { get; }
            public HttpRequestException Exception { get; }
            public HttpStatusCode StatusCode { get; }
            public string ContentType { get; }
            public Uri RequestUri { get; }

            /// <summary>
            /// Each read returns a new stream positioned at the start, so readers do not interfere
            /// with each other; with no body it returns an empty stream, never null.
            /// </summary>
            public MemoryStream Content
            {
                get
                {
                    if (mContent == null || mContent.Length == 0) return new MemoryStream();
                    return new MemoryStream(mContent);
                }
            }

            public byte[] ByteArrayContent
            {
                get
                {
                    // Null only for the constructor that takes an exception; an empty body gives
                    // an empty array.
                    if (mContent == null) return null;

                    // Copy over the array for protection
                    byte[] copyOfContent = new byte[mContent.Length];
                    mContent.CopyTo(copyOfContent, 0);
                    return copyOfContent;
                }
            }

            /// <summary>
            /// Returns error message built by this http response.        
            /// </summary>
            public string GetErrorMessage()
            {
                // If no failure, return empty string
                if (Success) return string.Empty;

                // Else build failure message
                var message = new StringBuilder();
                // Example: a 404 reply with content type text/plain and body nf gives: Response
                // Code 'NotFound'. Response Content Type 'text/plain'. Response Body 'nf'. The
                // body part is always added, even when it is empty.
                if (StatusCode != 0)
                {
                    message.Append($"Response Code '{StatusCode}'. ");
                }
                if (!string.IsNullOrEmpty(ContentType))
                {
                    message.Append($"Response Content Type '{ContentType}'. ");
                }
                string contentValue;
                using (var responseReader = new StreamReader(Content))
                    contentValue = responseReader.ReadToEnd();

                message.Append($"Response Body '{contentValue}'. ");

                if (Exception != null)
                {
                    // The status appears only when the inner exception is a WebException;
                    // otherwise the text reads Error Type ''.
                    message.Append($"Error Type '{(Exception.InnerException as WebException)?.Status}'. ");
                    message.Append($"Error Message '{Exception.Message}'.");
                }

                return message.ToString();
            }

            /// <summary>
            /// Adds http headers in http response message to the headers member variable.
            /// </summary>
            private void ProcessHeaders(HttpResponseHeaders headers)
            {
                // Each response header becomes one entry with its values joined by commas, so the
                // values a and b give a,b. Content headers such as Content-Type are not in this
                // collection and are captured separately.
                foreach (var value in headers) Headers.AddPlain(value.Key, string.Join(",", value.Value));
            }
        }
    }
}
