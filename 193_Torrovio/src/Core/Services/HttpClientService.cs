/*
 * Wraps one HttpClient and its handler behind a service that sends synchronous REST calls. A
 * caller first builds the pair with InitializeClient or hands one in through SetClient. It then
 * adjusts the shared default headers (authorization, Accept, custom headers) and the timeout.
 * Finally it sends Get, Post, Patch, Delete or multipart posts, each of which blocks until the
 * response arrives. Every header and send method first checks Initialized and throws
 * ApplicationException when no client is set. ResetClient and Dispose release both objects and
 * clear the fields, so InitializeClient or SetClient must run again before the next request.
 */
namespace Torrovio.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security;
    using System.Text;
    using RaltaRix;
    using global::RaltaRix.Utils.Extensions;
    using Torrovio.Core.Models;

    /// <summary>
    /// Defines the Http client service used for REST services.
    /// </summary>
    [Service(typeof(IHttpClientService), ServiceType.Local, SupportedContainers.RuntimeBuilderContainer | SupportedContainers.StandardComponentClassLoadContainer | SupportedContainers.RuntimeContainer)]
    public class HttpClientService : IHttpClientService, IDisposable
    {
        // Keys and constants

        private const String WEB_NEWLINE = "\r\n";

        private const String WEB_SEPARATOR = "--";
        private const String HYPHEN_WALL = "---------------------------";

        /// <summary>
        /// The bearer, basic and clear methods all use this one header name, so each of them
        /// replaces the single authorization value rather than stacking another.
        /// </summary>
        private const string HTTP_AUTH_HEADER_NAME = "Authorization";

        /// <summary>
        /// The HTTP client object.
        /// </summary>
        private HttpClient mClient;

        /// <summary>
        /// The HTTP client handler object.
        /// </summary>
        private HttpClientHandler mHandler;

        /// <inheritdoc />
        public void Dispose()
        {
            // Each field is checked and nulled separately, so a second Dispose call does nothing
            // further, and neither does a call made when only one field was set.
            if (mClient != null)
            {
                mClient.Dispose();
                mClient = null;
            }
            if (mHandler != null)
            {
                mHandler.Dispose();
                mHandler = null;
            }
        }

        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <value>
        /// The client.
        /// </value>
        protected internal HttpClient Client => mClient;

        /// <summary>
        /// Gets the handler.
        /// </summary>
        /// <value>
        /// The handler.
        /// </value>
        protected internal HttpClientHandler Handler => mHandler;

        /// <inheritdoc />
        public Boolean Initialized => mClient != null;

        /// <inheritdoc />
        public void InitializeClient(Boolean useDefaultCredentials, String proxyAddress)
        {
            // This flag only controls the credentials sent to the target server; the proxy below
            // always uses default credentials, whatever is passed here.
            mHandler = new HttpClientHandler() { UseDefaultCredentials = useDefaultCredentials };
            // A null, empty or whitespace proxy address leaves the handler's default proxy
            // settings in place.
            if (!String.IsNullOrWhiteSpace(proxyAddress))
            {
                // new Uri throws UriFormatException for a relative or malformed address, and the
                // client below is then not built.
                mHandler.Proxy = new WebProxy(new Uri(proxyAddress))
                {
                    UseDefaultCredentials = true
                };
            }
            // The client is built on the handler created above, and Dispose releases both of them
            // together.
            mClient = new HttpClient(mHandler);
        }

        /// <inheritdoc />
        public void SetTimeout(Int32 timeoutMilliseconds)
        {
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }
            // HttpClient rejects zero and negative values, other than an infinite timeout, and
            // throws once the client has sent its first request, so this must run right after
            // initialization; for example, 30000 gives a 30-second limit per request.
            mClient.Timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
        }

        /// <inheritdoc />
        public void ResetClient()
        {
            // Leaves the service uninitialized, so every later call that checks Initialized throws
            // until InitializeClient or SetClient runs again.
            Dispose();
        }

        /// <inheritdoc />
        public void SetBearerAuthorization(SecureString bearer)
        {
            // An empty secure string is treated the same as a missing one.
            if ((bearer == null) || (bearer.Length == 0))
            {
                throw new ArgumentNullException("bearer");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // Removing the header first keeps a single Authorization value; adding without
            // removing would append a second value to the existing header.
            mClient.DefaultRequestHeaders.Remove(HTTP_AUTH_HEADER_NAME);
            // TryAddWithoutValidation stores the text as given and skips the header parser's
            // format checks on the token.
            mClient.DefaultRequestHeaders.TryAddWithoutValidation(
                HTTP_AUTH_HEADER_NAME, "Bearer " + bearer.FromSecureString());
        }

        /// <inheritdoc />
        public void SetBasicAuthorization(String userName, SecureString password)
        {
            if (String.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }
            if ((password == null) || (password.Length == 0))
            {
                throw new ArgumentNullException("password");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // The header carries "user:password" as UTF-8 bytes in Base64; for user "a" and
            // password "b", the bytes of "a:b" encode to "YTpi", which gives "Basic YTpi".
            Byte[] credentialBytes = Encoding.UTF8.GetBytes(userName + ":" + password.FromSecureString());
            mClient.DefaultRequestHeaders.Remove(HTTP_AUTH_HEADER_NAME);
            mClient.DefaultRequestHeaders.TryAddWithoutValidation(
                HTTP_AUTH_HEADER_NAME, "Basic " + Convert.ToBase64String(credentialBytes));
            // Zeroes the byte copy of the credentials once the header text has been built from it.
            Array.Clear(credentialBytes, 0, credentialBytes.Length);
        }

        /// <inheritdoc />
        public void SetClient(HttpClient client, HttpClientHandler handler)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // The supplied objects become the ones used for requests and released by Dispose, and
            // Initialized turns true as soon as a non-null client is stored.
            mClient = client;
            mHandler = handler;
        }

        /// <inheritdoc />
        public void ClearAuthorization()
        {
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // Later requests go out with no Authorization header until one of the
            // Set...Authorization methods runs again.
            mClient.DefaultRequestHeaders.Remove(HTTP_AUTH_HEADER_NAME);
        }

        /// <inheritdoc />
        public void SetAcceptHeader(IEnumerable<String> values)
        {
            // Check params.
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // Set values.
            mClient.DefaultRequestHeaders.Accept.Clear();
            // Each value must be a bare media type such as "application/json", or the header value
            // constructor throws FormatException; values added before that point stay in the list.
            values.ForEach(value =>
            {
                mClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(value));
            });
        }

        /// <inheritdoc />
        public void SetHeader(String headerName, IEnumerable<String> values)
        {
            // Check params.
            if (String.IsNullOrWhiteSpace(headerName))
            {
                throw new ArgumentNullException("headerName");
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // Set header.
            mClient.DefaultRequestHeaders.Remove(headerName);
            // Replaces all earlier values for this name with the given sequence;
            // HttpRequestHeaders rejects content header names such as Content-Type here and throws
            // InvalidOperationException.
            mClient.DefaultRequestHeaders.Add(headerName, values);
        }

        [ExcludeFromCodeCoverage]
        public HttpResponseMessage Post(String requestUri, HttpContent content)
        {
            // Validate the client is initialized.
            if (String.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // Waiting on .Result blocks the calling thread, and transport failures and timeouts
            // surface wrapped in AggregateException. Error statuses come back as a normal
            // response, which the caller must dispose.
            return mClient.PostAsync(requestUri, content).Result;
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public Boolean PostMultipart(
            String requestUri, IEnumerable<MultipartContentInfo> multipartInfos, out HttpStatusCode statusCode,
            out String responseContent)
        {
            // Check params.
            if (String.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            if (multipartInfos == null)
            {
                throw new ArgumentNullException("multipartInfos");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // Both settings go onto the client's default headers, so they stay in effect for every
            // later request from this client, not just this post.
            mClient.DefaultRequestHeaders.ExpectContinue = true;
            mClient.DefaultRequestHeaders.Connection.Add("Keep-Alive");
            // The boundary is the hyphen prefix followed by the current tick count in lowercase
            // hex, so it varies between calls.
            var builder = HYPHEN_WALL + DateTime.Now.Ticks.ToString("x");
            var multiPartContent = new MultipartFormDataContent(builder);
            // All parts are built before anything is sent, so an unsupported part type throws
            // before the request starts.
            foreach (var multipartInfo in multipartInfos)
            {
                var multipartInfoFile = multipartInfo as MultipartContentInfoFile;
                if (multipartInfoFile != null)
                {
                    using (var fs = File.OpenRead(multipartInfoFile.FilePath))
                    {
                        // The whole file is read into memory; the stream closes when the using
                        // block ends, after the bytes have been copied into the content.
                        var fileContent = new ByteArrayContent(new BinaryReader(fs).ReadBytes((int)fs.Length));
                        // The name and file name are wrapped in literal quotes here, so the
                        // disposition header carries them quoted.
                        fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                        {
                            Name = "\"" + multipartInfo.MultipartName + "\"",
                            FileName = "\"" + multipartInfo.FileName + "\""
                        };
                        multiPartContent.Add(fileContent);
                    }
                }
                else
                {
                    throw new ApplicationException(
                        multipartInfo.GetType().Name + " is not supported.");
                }
            }

            // The response is disposed on leaving this block, so its body is read into
            // responseContent first. Status and body are set for error responses too, and the
            // return value is true only for 2xx codes.
            using (var response = mClient.PostAsync(requestUri, multiPartContent).Result)
            {
                responseContent = response.Content.ReadAsStringAsync().Result;
                statusCode = response.StatusCode;
                return response.IsSuccessStatusCode;
            }
        }

        [ExcludeFromCodeCoverage]
        public HttpResponseMessage Delete(String requestUri)
        {
            // Validate the client is initialized.
            if (String.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // The same blocking and ownership rules as Post apply here: the caller must dispose
            // the returned response.
            return mClient.DeleteAsync(requestUri).Result;
        }

        [ExcludeFromCodeCoverage]
        public HttpResponseMessage Patch(String requestUri, HttpContent content)
        {
            // Validate the client is initialized.
            if (String.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // The verb is given by name through a custom HttpMethod and sent with SendAsync, and
            // the request still carries the client's default headers like the other calls.
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri);
            request.Content = content;
            return mClient.SendAsync(request).Result;
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public HttpResponseMessage Get(String requestUri)
        {
            // Validate the client is initialized.
            if (String.IsNullOrWhiteSpace(requestUri))
            {
                throw new ArgumentNullException("requestUri");
            }
            if (!Initialized)
            {
                throw new ApplicationException("Client not initialized.");
            }

            // The response is returned whatever its status; the caller checks IsSuccessStatusCode
            // and disposes it.
            return mClient.GetAsync(requestUri).Result;
        }
    }
}
