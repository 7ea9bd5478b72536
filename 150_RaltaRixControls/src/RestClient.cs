/*
 * Sends HTTP requests through HttpClient for RestClientBase, which calls InternalExecuteRequest
 * with a URL and an optional body. Authentication is kept as one ready-made Authorization header
 * string, filled in by the basic, bearer and custom setters or cleared to empty. Each request
 * first checks the URL: it must be absolute, use HTTP or HTTPS, carry no user info, and match the
 * scheme and server of ServerUriBase when that is set. PrimeClient then builds a fresh HttpClient
 * from the current Timeout, Authorization, Accept and custom header settings. The query string is
 * appended, the result is checked again, and the request is sent and waited on synchronously.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

using Torrovio.RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Extension of <c>RestClientBase</c> implementing REST Client capabilities utilizing <c>HttpClient</c>. 
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(RestClient), "RestClient.bmp")]
    [System.ComponentModel.ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [System.ComponentModel.ToolboxItem(true)]
    [System.ComponentModel.DesignerCategory("Code")]
    public class RestClient : RestClientBase, ISensitiveControl
    {
        #region Constants
        /// <summary>
        /// Header name under which the Authorization property value is added to every request.
        /// </summary>
        private const string HTTP_AUTH_HEADER_NAME = "Authorization";
        #endregion

        #region Properties and Class State
        /// <summary>
        /// Replaced with a new instance by PrimeClient on every request, so property changes made
        /// between requests always apply to the next one.
        /// </summary>
        HttpClient mClient;

        #region Request
        /// <summary>
        /// Authorization header value of the request.
        /// </summary>
        [Category("Request"), Description("Authorization header value of the request."), Editor("RaltaRix.Controls.Design.RESTClient.AuthorizationHeaderEditor, RaltaRix.Controls.Design", typeof(System.Drawing.Design.UITypeEditor))]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public string Authorization { get; set; }

        /// <summary>
        /// Indicates if default logon user credential should be sent with the request.
        /// </summary>
        [Category("Request"), Description("Indicates if default logon user credential should be sent with the request.")]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public bool UseDefaultCredentials { get; set; }
        #endregion

        #region Server Connectivity
        /// <summary>
        /// The protocol, host name, and port number (optional), of the request.
        /// </summary>
        [Category("Server Connectivity"), Description("The protocol, host name, and port number (optional), of the request.")]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        [RefreshProperties(RefreshProperties.All)]
        public string ServerUriBase { get; set; }

        /// <summary>
        /// The full Uri of the server combined from base and path user inputs.
        /// </summary>
        [Category("Server Connectivity"), Description("The full Uri of the server combined from base and path user inputs.")]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public override string ServerUriFull { get { return UrlCombine(ServerUriBase, ServerUriPath); } }
        #endregion
        #endregion

        #region Class Methods
        /// <summary>
        /// Set Authorization header to use basic authentication.
        /// </summary>
        [Category("Authentication"), Description("Set Authorization header to use basic authentication.")]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public void SetBasicAuthentication(string username, [Sensitive] string password)
        {
            // Both parts are checked before encoding; an empty username or password is accepted
            // and still produces a header.
            if (username == null)
            {
                throw new ArgumentNullException(nameof(username));
            }
            if (password == null)
            {
                throw new ArgumentNullException(nameof(password));
            }

            // Joins the two values with a colon, e.g. "user" and "pw" give "user:pw", then takes
            // the UTF-8 bytes for Base64 encoding.
            byte[] credentialBytes = Encoding.UTF8.GetBytes(username + ":" + password);

            // Stores the complete header value, scheme word included; PrimeClient sends it
            // unchanged.
            Authorization = "Basic " + Convert.ToBase64String(credentialBytes);
        }

        /// <summary>
        /// Set Authorization header to use bearer authentication.
        /// </summary>
        [Category("Authentication"), Description("Set Authorization header to use bearer authentication.")]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public void SetBearerAuthentication(string token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            // The token is appended as given with a single space after the scheme word, and
            // nothing is trimmed or encoded.
            Authorization = "Bearer " + token;
        }

        /// <summary>
        /// Set Authorization header to use custom authentication value.
        /// </summary>
        [Category("Authentication"), Description("Set Authorization header to use custom authentication value.")]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public void SetCustomAuthentication(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The value becomes the whole header, with no scheme prefix added.
            Authorization = value;
        }

        /// <summary>
        /// Clear Authorization header value.
        /// </summary>
        [Category("Authentication"), Description("Clear Authorization header value.")]
        [MemberVisibility(MemberVisibilityLevel.Visible)]
        public void ClearAuthentication()
        {
            // An empty string rather than null, which PrimeClient treats as "no header" because it
            // skips null or whitespace values.
            Authorization = string.Empty;
        }

        /// <summary>
        /// Prepare <c>HttpClient</c> based on supplied configuration.
        /// </summary>
        private void PrimeClient()
        {
            // Cookies are turned off on the handler, so no cookie state carries over between
            // requests; the credentials flag is read at request time.
            mClient = new HttpClient(new HttpClientHandler { UseDefaultCredentials = UseDefaultCredentials, UseCookies = false });

            // Timeout is taken in milliseconds; zero or a negative value leaves the HttpClient
            // default timeout in place.
            if (Timeout > 0)
            {
                mClient.Timeout = TimeSpan.FromMilliseconds(Timeout);
            }

            // A null, empty or whitespace Authorization sends no Authorization header at all.
            if (!string.IsNullOrWhiteSpace(Authorization))
            {
                // IMPORTANT: When using `TryAddWithoutValidation` method, be mindful to keep the inputs sanitized
                //            and make sure the `Authorization` string will never contain any invalid sequence such as CRLF.
                // Ref:       https://media.blackhat.com/us-13/US-13-Fisher-HTTP-Response-Smuggling-Slides.pdf
                mClient.DefaultRequestHeaders.TryAddWithoutValidation(HTTP_AUTH_HEADER_NAME, Authorization);
            }

            // The Accept value must parse as a media type, otherwise the
            // MediaTypeWithQualityHeaderValue constructor throws before any request is sent.
            mClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(Accept));

            // IMPORTANT: When using `TryAddWithoutValidation` method, be mindful to keep the inputs sanitized and make sure they are not
            //            empty strings and will never contain any invalid sequences such as CRLF or capital Host.
            // Ref:       https://media.blackhat.com/us-13/US-13-Fisher-HTTP-Response-Smuggling-Slides.pdf
            foreach (RESTClientHeader header in CustomHeaders)
            {
                // Added without header validation, so every name and value from CustomHeaders is
                // sent as given on each request.
                mClient.DefaultRequestHeaders.TryAddWithoutValidation(header.HeaderName, header.HeaderValue);
            }
        }

        /// <summary>
        /// Make a <c>HttpClient</c> request with provided url and content object.
        /// </summary>
        /// <param name="url">Request url to send to.</param>
        /// <param name="content">Request body content or form data.</param>
        /// <returns>The http response message.</returns>
        protected override HttpResponseMessage InternalExecuteRequest(string url, HttpContent content)
        {
            // Rejects a null or blank URL before parsing, so ValidateRequestUri always receives
            // text.
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new UriFormatException();
            }

            // Validates the caller's URL before any client setup, so a bad URL fails before any
            // header or body is touched.
            var requestUri = ValidateRequestUri(url);

            // Clears only the charset parameter of the body's Content-Type and keeps the media
            // type, e.g. "application/json; charset=utf-8" becomes "application/json".
            if (RemoveContentTypeCharset)
            {
                content.Headers.ContentType.CharSet = string.Empty;
            }

            // Must run before sending, because it rebuilds the HttpClient that SendAsync uses
            // below.
            PrimeClient();

            // Appending the query string produces a new URL, so it is validated again and the
            // checked Uri is the one actually requested.
            url = AddQueryStringtoUri(requestUri.AbsoluteUri);
            requestUri = ValidateRequestUri(url);

            // Turns the enum name into the request verb, e.g. SupportedHttpMethods.PATCH becomes
            // "PATCH".
            var method = new HttpMethod(HttpMethod.ToString());
            var request = new HttpRequestMessage(method, requestUri);

            // Only POST, PUT and PATCH carry the body; for any other method the content argument
            // is dropped.
            switch (HttpMethod)
            {
                case SupportedHttpMethods.POST:
                case SupportedHttpMethods.PUT:
                case SupportedHttpMethods.PATCH:
                    request.Content = content;
                    break;
            }

            // Logs the method and the final absolute URI, query included, before the call.
            Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, $"{nameof(RestClient)} - Start executing request. Method:'{HttpMethod.ToString()}'. URI:'{requestUri.AbsoluteUri}'.");

            // Blocks until the response arrives; failures such as a timeout surface wrapped in an
            // AggregateException from Result.
            var response = mClient.SendAsync(request).Result;
            
            // Logged only when a response is received; a status such as 404 still reaches here and
            // is returned rather than thrown.
            Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, $"{nameof(RestClient)} - Finished executing request. Method:'{HttpMethod.ToString()}'. URI:'{requestUri.AbsoluteUri}'. Status Code:'{response.StatusCode.ToString()}({(int)response.StatusCode})'.");

            return response;
        }

        /// <summary>
        /// Always true for this control, whatever its settings.
        /// </summary>
        public bool InherentlySensitive => true;

        /// <summary>
        /// Returns the parsed URI, or throws for a relative URI, a scheme other than HTTP or HTTPS,
        /// user info, or a server that differs from ServerUriBase.
        /// </summary>
        private Uri ValidateRequestUri(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri requestUri))
            {
                throw new UriFormatException("Request URI must be an absolute URI.");
            }

            // Scheme names are compared without regard to case.
            if (!string.Equals(requestUri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(requestUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Request URI scheme must be HTTP or HTTPS.");
            }

            if (!string.IsNullOrWhiteSpace(requestUri.UserInfo))
            {
                throw new InvalidOperationException("Request URI must not contain user information.");
            }

            // With no ServerUriBase set, any HTTP or HTTPS host is allowed.
            if (!string.IsNullOrWhiteSpace(ServerUriBase))
            {
                if (!Uri.TryCreate(ServerUriBase, UriKind.Absolute, out Uri serverUri))
                {
                    throw new UriFormatException("Base server URI must be an absolute URI.");
                }

                if (Uri.Compare(serverUri, requestUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    throw new InvalidOperationException("Request URI host must match the configured server base URI.");
                }
            }

            return requestUri;
        }
        #endregion
    }
}
