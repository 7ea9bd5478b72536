/*
 * Configures and sends HTTP requests from a designer-editable component, and publishes generated
 * methods whose parameters come from the configured parameter lists and the path variables. A
 * request body is either a raw string or is built from InputParameters, as JSON with dotted keys
 * nested into objects or as form-url-encoded pairs, depending on ContentType. Every send goes
 * through the virtual InternalExecuteRequest with ServerUriFull, both supplied by a derived class.
 * The latest response headers are kept in a field shared by GetResponseHeader and the overloads
 * that return headers. InitializeDynamicMembers rebuilds the generated method descriptions, and
 * InvokeMethod maps calls to them onto positional object arrays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
using System.IO.Compression;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Base component for REST clients; it holds request settings and body building, while the
    /// derived class supplies the full URI and the actual transport through the virtual members at
    /// the end.
    /// </summary>
    [ToolboxItem(false)]
    public class RestClientBase : Component, IDynamicMemberProvider, IDynamicMethodHandler
    {
        #region inner types
        /// <summary>
        /// Name/value pair sent as an extra request header; Name is read-only and is the label
        /// shown for the entry in the collection editor.
        /// </summary>
        public class RESTClientHeader
        {
            [Browsable(false)]
            public string Name
            {
                // Returns the "New Header" placeholder until HeaderName is first assigned, then
                // follows HeaderName.
                get { return mDisplayName; }
            }
            public string HeaderName 
            {
                get { return mHeaderName; }
                set
                {
                    mHeaderName = value;
                    mDisplayName = value;
                }
            }
            public string HeaderValue { get; set; } = string.Empty;

            private string mDisplayName = "New Header";
            private string mHeaderName = string.Empty;
        }

        /// <summary>
        /// Key/value pair used for query parameters, body inputs and response outputs alike; for
        /// outputs the Key is a JSON path into the response.
        /// </summary>
        public class RESTClientParameter
        {
            [Browsable(false)]
            public string Name
            {
                // Returns "New Parameter" until Key is first assigned, then follows Key.
                get { return mDisplayName; }
            }
            public string Key
            {
                get { return mKeyName; }
                set
                {
                    mKeyName = value;
                    mDisplayName = value;
                }
            }
            public string Value { get; set; } = string.Empty;

            private string mDisplayName = "New Parameter";
            private string mKeyName = string.Empty;
        }

        public enum SupportedHttpMethods
        {
            GET,
            PUT,
            POST,
            DELETE,
            HEAD,
            PATCH,
            OPTIONS,
            CONNECT,
            TRACE,
        }
        #endregion
    
        protected const string CATEGORY_URI = "Server Connectivity";
        protected const string CATEGORY_PARAMS = "Parameters";
        protected const string CATEGORY_REQUEST = "Request";
        protected const string CATEGORY_RESPONSE = "Response";
        protected const string CATEGORY_CUSTOM_HEADERS = "Custom Headers";
        protected const string CATEGORY_AUTHENTICATION = "Authentication";

        protected const string HTTP_CONTENT_ALL = "*/*";
        protected const string HTTP_CONTENT_TEXT = "text/plain";
        protected const string HTTP_CONTENT_JSON = "application/json";
        protected const string HTTP_CONTENT_XML = "application/xml";
        protected const string HTTP_CONTENT_FORM_URL = "application/x-www-form-urlencoded";
        /// <summary>
        /// Matches each brace-delimited path variable including its braces; for
        /// "/users/{id}/orders/{orderId}" it yields "{id}" and "{orderId}", and those texts become
        /// the generated parameter names.
        /// </summary>
        private const string URI_PATH_VAR_REGEX = @"({[^}]*})";

        /// <summary>
        /// Holds the generated method descriptions published to the designer and automation; it is
        /// refreshed from mMethods by InitializeDynamicMembers.
        /// </summary>
        private readonly DynamicMemberCollection mDynamicMembers;
        private readonly List<RESTClientHeader> mCustomHeaders;
        private readonly List<RESTClientParameter> mInputs;
        private readonly List<RESTClientParameter> mOutputs;
        private readonly List<RESTClientParameter> mUriQueries;
        private string mAccept;
        private string mContentType;
        /// <summary>
        /// The path as designed, with any {variable} placeholders still in it.
        /// </summary>
        private string mUriPath;
        /// <summary>
        /// The path after placeholder substitution by SetUriPathWithParameters; null means no
        /// substitution is in effect, and assigning ServerUriPath resets it to null.
        /// </summary>
        private string mUriPathProcessed;

        /// <summary>
        /// Scratch list rebuilt on each InitializeDynamicMembers call and then handed to
        /// mDynamicMembers.
        /// </summary>
        private readonly List<DynamicMethodInfo> mMethods;

        /// <summary>
        /// Headers of the most recent response returned by InternalExecuteRequest through an
        /// Execute or ExecuteWithParameters overload; null until the first such response.
        /// </summary>
        private HttpResponseHeaders mResponseHeaders;

        #region Constructors

        /// <summary>
        /// Builds the dynamic member list once here; at this point the parameter lists are empty
        /// and no path is set, so no generated methods are described until a later refresh.
        /// </summary>
        public RestClientBase()
            : base()
        {
            mDynamicMembers = new DynamicMemberCollection(this);
            mCustomHeaders = new List<RESTClientHeader>();
            mInputs = new List<RESTClientParameter>();
            mOutputs = new List<RESTClientParameter>();
            mUriQueries = new List<RESTClientParameter>();

            mMethods = new List<DynamicMethodInfo>();
            InitializeDynamicMembers();
        }

        #endregion 

        #region Inputs/Outputs

        [Category(CATEGORY_PARAMS)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The query parameters and values that will be used to generate query string.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor("RaltaRix.Controls.Design.RESTClient.UriQueryParameterEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
        public List<RESTClientParameter> UriQueryParameters
        {
            get
            {
                return mUriQueries;
            }
        }

        /// <summary>
        /// Appended to the request URI by AddQueryStringtoUri; it is overwritten whenever either
        /// SetUriQueryWithParameters variant runs.
        /// </summary>
        [Category(CATEGORY_PARAMS)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The query as a string.")]
        public string UriQueryString { get; set; }

        /// <summary>
        /// Each entry becomes a body field; at runtime the values used come either from these
        /// entries or from the arguments of the generated ExecuteWithParameters method.
        /// </summary>
        [Category(CATEGORY_PARAMS)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The Input values will be used to generate JSON body for the request.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor("RaltaRix.Controls.Design.RESTClient.InputParameterEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
        public List<RESTClientParameter> InputParameters
        {
            get
            {
                return mInputs;
            }
        }

        /// <summary>
        /// Each Key is evaluated as a JSON path against the response body by the generated
        /// ExecuteWithParameters method.
        /// </summary>
        [Category(CATEGORY_PARAMS)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The output values will be parsed from server response JSON body.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor("RaltaRix.Controls.Design.RESTClient.OutputParameterEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
        public List<RESTClientParameter> OutputParameters
        {
            get
            {
                return mOutputs;
            }
        }

        #endregion 

        #region Request

        [Category(CATEGORY_REQUEST)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Custom headers of the request.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor("RaltaRix.Controls.Design.RESTClient.CustomHeaderEditor, RaltaRix.Controls.Design", typeof(UITypeEditor))]
        public List<RESTClientHeader> CustomHeaders
        {
            get
            {
                return mCustomHeaders;
            }
        }

        [Category(CATEGORY_REQUEST)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Accept header value of the request. Default accepted content type is 'application/json'")]
        [DefaultValue(HTTP_CONTENT_JSON)]
        public string Accept 
        {
            get
            {
                // Blank values fall back to JSON both when stored and when read, so the property
                // never yields an empty string.
                if (string.IsNullOrWhiteSpace(mAccept))
                {
                    return HTTP_CONTENT_JSON;
                }
                return mAccept;
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    mAccept = HTTP_CONTENT_JSON;
                }
                else
                {
                    mAccept = value;
                }
            }
        }

        [Category(CATEGORY_REQUEST)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The Content-Type of the request body. Default request content type is 'application/json'")]
        [DefaultValue(HTTP_CONTENT_JSON)]
        public string ContentType
        {
            get
            {
                if (string.IsNullOrWhiteSpace(mContentType))
                {
                    return HTTP_CONTENT_JSON;
                }
                // Lower-cased so that GenerateRequestBody can match it against the lower-case
                // constants; only exact values match, so a value with extra parameters such as a
                // charset is not accepted there.
                return mContentType.ToLower();
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    mContentType = HTTP_CONTENT_JSON;
                }
                else
                {
                    mContentType = value;
                }
            }
        }
        [Category(CATEGORY_REQUEST)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The timespan to wait before the request times out in milliseconds. If timeout equals 0 then the default value will be used.")]
        public int Timeout { get; set; }

        [Category(CATEGORY_REQUEST)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The HTTP method that will be used by the request.")]
        public SupportedHttpMethods HttpMethod { get; set; }

        [Category(CATEGORY_REQUEST)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("If checked the Charset definition will be removed from the Request Header Content-Type")]
        [DefaultValue(false)]
        public bool RemoveContentTypeCharset { get; set; }

        #endregion 

        #region Connection

        /// <summary>
        /// Get-only with no value assigned in this class, so it is null unless a derived class
        /// overrides it.
        /// </summary>
        [Category(CATEGORY_URI)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The full Uri of the server combined from base and path user inputs.")]
        public virtual string ServerUriFull
        {
            get;
        }

        [Category(CATEGORY_URI)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("The path of the request. Use { } to include variables in the path, for example, /path/{variable1}/{variable2}/. Use SetUriPathWithParameters method to set the variables in automation.")]
        [RefreshProperties(RefreshProperties.All)]
        public string ServerUriPath 
        {
            // Once variables have been substituted the processed path is reported instead of the
            // designed one.
            get
            {
                if (mUriPathProcessed == null)
                {
                    return mUriPath;
                }
                else
                {
                    return mUriPathProcessed;
                }
            }
            // Setting a new path discards any substituted path and rebuilds the generated members,
            // since the set of {variable} parameters may have changed.
            set
            {
                mUriPath = value;
                mUriPathProcessed = null;
                RefreshDynamicMembers();
            }
        }

        #endregion 

        #region Dynamic Members

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [MemberVisibility(MemberVisibilityLevel.Supplemental)]
        public DynamicMemberCollection DynamicMembers
        {
            get
            {
                return mDynamicMembers;
            }
        }

        /// <summary>
        /// Dispatches a call on a generated method by its name; the parameters array is positional
        /// and is also used to return output values in place.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Supplemental)]
        public object InvokeMethod(string methodName, object[] parameters, string source)
        {
            if (methodName == null)
            {
                throw new ArgumentNullException("methodName");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            switch (methodName)
            {
                case METHOD_NAME_EXECUTE:
                    return InternalDynamicExecuteWithParameters(parameters);
                case METHOD_NAME_URI_QUERY:
                    return InternalDynamicSetUriQueryWithParameters(parameters);
                case METHOD_NAME_URI_PATH:
                    return InternalDynamicSetUriPath(parameters);
                default:
                    // Names not produced by InitializeDynamicMembers are rejected.
                    throw new NotImplementedException("methodName");
            }
        }

        #endregion 

        #region Public Methods

        [Category(CATEGORY_CUSTOM_HEADERS)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Clear all custom headers from the request.")]
        public void ClearCustomHeaders()
        {
            mCustomHeaders.Clear();
        }

        [Category(CATEGORY_CUSTOM_HEADERS)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Add a custom header to the request.")]
        public void AddCustomHeader(string headerName, string headerValue)
        {
            // A blank name is rejected before adding; duplicates are allowed, and
            // RemoveCustomHeader removes every entry with a matching name.
            if (string.IsNullOrWhiteSpace(headerName))
            {
                throw new ArgumentNullException("headerName");
            }

            mCustomHeaders.Add(new RESTClientHeader() { HeaderName = headerName, HeaderValue = headerValue });
        }

        [Category(CATEGORY_CUSTOM_HEADERS)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Remove all custom headers with the given name from the request.")]
        public void RemoveCustomHeader(string headerName)
        {
            if (string.IsNullOrWhiteSpace(headerName))
            {
                throw new ArgumentNullException("headerName");
            }
            // Header names are compared case-insensitively, so "X-Key" also removes "x-key".
            mCustomHeaders.RemoveAll(item => item.HeaderName.Equals(headerName, StringComparison.OrdinalIgnoreCase));
        }

        [Category(CATEGORY_CUSTOM_HEADERS)]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Get a specific header value for a given header name.")]
        public bool GetResponseHeader(string headerName, out string headerValue)
        {
            headerValue = null;
            try
            {
                var values = mResponseHeaders.GetValues(headerName);
                // Multiple values for one header are concatenated with no separator, so values "a"
                // and "b" come back as "ab".
                headerValue = string.Join("", values);
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.RUNTIME, "RestClientBase.GetResponseHeader - Header was not found");
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        [Description("Set the Uri query string using parameters and values from the UriQueryParameters property.")]
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        public string SetUriQueryWithParameters()
        {
            // Uses the stored Values of UriQueryParameters, unlike the generated variant, which
            // takes values from its call arguments.
            UriQueryString = GenerateUriQueryString();
            return UriQueryString;
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url. Will use InputParams property to generate request body.")]
        public bool ExecuteWithParameters(out int statusCode, out string responseBody, out HttpResponseHeaders responseHeaders)
        {
            var result = ExecuteWithParameters(out statusCode, out responseBody);
            // Read after the call; on failure the field is left unchanged, so these are the
            // headers of the last request that got a response, or null if none has.
            responseHeaders = mResponseHeaders;

            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url. Will use InputParams property to generate request body.")]
        public bool ExecuteWithParameters(out int statusCode, out string responseBody)
        {
            try
            {
                HttpContent requestContent = GenerateRequestBody(mInputs);

                HttpResponseMessage responseMessage = InternalExecuteRequest(ServerUriFull, requestContent);
                statusCode = (int)responseMessage.StatusCode;
                // Blocks on the asynchronous read, so the call does not return until the whole
                // body has been read.
                responseBody = responseMessage.Content.ReadAsStringAsync().Result;
                mResponseHeaders = responseMessage.Headers;

                // Non-2xx responses still fill statusCode and responseBody and only make the
                // result false.
                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                // A status of -1 marks a failure to send or read, as opposed to an HTTP error
                // status; the exception message is passed back as the body.
                statusCode = -1;
                Diagnostic.TraceError(TraceCategory.RUNTIME, "RestClient.ExecuteWithParameters - Exception thrown while executing request.");
                Diagnostic.PublishException(ex);
                responseBody = ex.Message;
                return false;
            }
        }
        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url returning binary result. Will use InputParams property to generate request body.")]
        public bool ExecuteWithParameters(out int statusCode, out byte[] responseBytes, out HttpResponseHeaders responseHeaders)
        {
            var result = ExecuteWithParameters(out statusCode, out responseBytes);
            responseHeaders = mResponseHeaders;

            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url returning binary result. Will use InputParams property to generate request body.")]
        public bool ExecuteWithParameters(out int statusCode, out byte[] responseBytes)
        {
            try
            {
                HttpContent requestContent = GenerateRequestBody(mInputs);

                HttpResponseMessage responseMessage = InternalExecuteRequest(ServerUriFull, requestContent);
                statusCode = (int)responseMessage.StatusCode;
                responseBytes = responseMessage.Content.ReadAsByteArrayAsync().Result;
                mResponseHeaders = responseMessage.Headers;

                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                statusCode = -1;
                // An empty array rather than null, so callers can read the length without a null
                // check.
                responseBytes = [];
                Diagnostic.TraceError(TraceCategory.RUNTIME, "RestClient.ExecuteWithParameters - Exception thrown while executing request.");
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url returning HTTP Response. Will use InputParams property to generate request body.")]
        public bool ExecuteWithParameters(out int statusCode, out HttpResponseMessage response, out HttpResponseHeaders responseHeaders)
        {
            var result = ExecuteWithParameters(out statusCode, out response);
            responseHeaders = mResponseHeaders;

            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url returning HTTP Response. Will use InputParams property to generate request body.")]
        public bool ExecuteWithParameters(out int statusCode, out HttpResponseMessage response)
        {
            try
            {
                HttpContent requestContent = GenerateRequestBody(mInputs);

                response = InternalExecuteRequest(ServerUriFull, requestContent);
                statusCode = (int)response.StatusCode;
                mResponseHeaders = response.Headers;

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                statusCode = -1;
                // On failure the response is null and statusCode is -1.
                response = null;
                Diagnostic.TraceError(TraceCategory.RUNTIME, "RestClient.ExecuteWithParameters - Exception thrown while executing request.");
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url. Will use provided string input as request body.")]
        public bool Execute(string requestBody, out int statusCode, out string responseBody, out HttpResponseHeaders responseHeaders)
        {
            var result = Execute(requestBody, out statusCode, out responseBody);
            responseHeaders = mResponseHeaders;

            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url. Will use provided string input as request body.")]
        public bool Execute(string requestBody, out int statusCode, out string responseBody)
        {
            try
            {
                // A null body is sent as empty content with the configured media type.
                StringContent requestContent = new StringContent(requestBody ?? string.Empty, Encoding.UTF8, ContentType);

                HttpResponseMessage responseMessage = InternalExecuteRequest(ServerUriFull, requestContent);
                statusCode = (int)responseMessage.StatusCode;
                responseBody = responseMessage.Content.ReadAsStringAsync().Result;
                mResponseHeaders = responseMessage.Headers;

                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                statusCode = -1;
                Diagnostic.TraceError(TraceCategory.RUNTIME, "RestClient.Execute - Exception thrown while executing request.");
                Diagnostic.PublishException(ex);
                responseBody = ex.Message;
                return false;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url returning binary result. Will use provided string input as request body.")]
        public bool Execute(string requestBody, out int statusCode, out byte[] responseBytes, out HttpResponseHeaders responseHeaders)
        {
            var result = Execute(requestBody, out statusCode, out responseBytes);
            responseHeaders = mResponseHeaders;

            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url returning binary result. Will use provided string input as request body.")]
        public bool Execute(string requestBody, out int statusCode, out byte[] responseBytes)
        {
            try
            {
                StringContent requestContent = new StringContent(requestBody ?? string.Empty, Encoding.UTF8, ContentType);

                HttpResponseMessage responseMessage = InternalExecuteRequest(ServerUriFull, requestContent);
                statusCode = (int)responseMessage.StatusCode;
                responseBytes = responseMessage.Content.ReadAsByteArrayAsync().Result;
                mResponseHeaders = responseMessage.Headers;

                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                statusCode = -1;
                responseBytes = [];
                Diagnostic.TraceError(TraceCategory.RUNTIME, "RestClient.Execute - Exception thrown while executing request.");
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url returning HTTP Response. Will use provided string input as request body.")]
        public bool Execute(string requestBody, out int statusCode, out HttpResponseMessage response, out HttpResponseHeaders responseHeaders)
        {
            var result = Execute(requestBody, out statusCode, out response);
            responseHeaders = mResponseHeaders;

            return result;
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Execute the request against the provided server url returning HTTP Response. Will use provided string input as request body.")]
        public bool Execute(string requestBody, out int statusCode, out HttpResponseMessage response)
        {
            try
            {
                StringContent requestContent = new StringContent(requestBody ?? string.Empty, Encoding.UTF8, ContentType);

                response = InternalExecuteRequest(ServerUriFull, requestContent);
                statusCode = (int)response.StatusCode;
                mResponseHeaders = response.Headers;

                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                statusCode = -1;
                response = null;
                Diagnostic.TraceError(TraceCategory.RUNTIME, "RestClient.Execute - Exception thrown while executing request.");
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Automatic)]
        [Description("Decompress a compressed value.")]
        public bool Decompress(byte[] compressedValue, out byte[] decompressedValue, out string errorMessage)
        {
            try
            {
                using (var mStreamIn = new MemoryStream(compressedValue))
                {
                    using (var mStreamOut = new GZipStream(mStreamIn, CompressionMode.Decompress))
                    {
                        // The decompressed bytes are collected into an array before the streams
                        // are disposed by the using blocks.
                        decompressedValue = mStreamOut.ToArray();
                        errorMessage = string.Empty;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                decompressedValue = [];
                errorMessage = ex.Message;
                return false;
            }
        }

        #endregion 

        #region Hidden Methods

        /// <summary>
        /// Sends to the given URL instead of ServerUriFull; unlike the public overloads it neither
        /// catches exceptions nor records the response headers.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Supplemental)]
        public HttpResponseMessage ExecuteWithParameters(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("Invalid URL");
            }

            var requestContent = GenerateRequestBody(mInputs);
            return InternalExecuteRequest(url, requestContent);
        }

        /// <summary>
        /// Sends the given text to the given URL; exceptions from sending propagate to the caller,
        /// and the response headers are not recorded.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Supplemental)]
        public HttpResponseMessage Execute(string url, string requestBody)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("Invalid URL");
            }

            if (requestBody == null)
	        {
                requestBody = string.Empty;
	        }

            var requestContent = new StringContent(requestBody, Encoding.UTF8, ContentType);
            return InternalExecuteRequest(url, requestContent);
        }

        /// <summary>
        /// Rebuilds the generated members only while the component is sited in a designer in design
        /// mode and not during a build; in any other state it does nothing.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Supplemental)]
        public void RefreshDynamicMembers()
        {
            if (ComponentSite.InBuildMode(this))
            {
                return;
            }
            if (Site == null)
            {
                return;
            }
            if (!Site.DesignMode)
            {
                return;
            }
            InitializeDynamicMembers();
        }

        #endregion 

        /// <summary>
        /// Rebuilds mMethods from scratch in a fixed order: path variables, execute, then query,
        /// and publishes the result; each step adds nothing when it has nothing to describe.
        /// </summary>
        private void InitializeDynamicMembers()
        {
            mMethods.Clear();

            InitializeDynamicSetUriPath();
            InitializeDynamicExecuteWithParameters();
            InitializeDynamicSetUriQueryWithParameters();

            mDynamicMembers.UpdateMethods(mMethods);
        }

        /// <summary>
        /// Describes SetUriPathWithParameters with one string input per {variable} in the designed
        /// path, in the order they appear; nothing is added when the path is blank or has no
        /// variables.
        /// </summary>
        private void InitializeDynamicSetUriPath()
        {
            if (string.IsNullOrWhiteSpace(mUriPath))
            {
                return;
            }

            Regex regex = new Regex(URI_PATH_VAR_REGEX);
            MatchCollection mathes = regex.Matches(mUriPath);
            if (mathes.Count == 0)
            {
                return;
            }

            List<DynamicParameterInfo> inputs = new List<DynamicParameterInfo>();
            int i = 0;
            foreach (Match item in mathes)
            {
                // The parameter name is the matched text including braces, for example "{id}", and
                // its position i must match the index InternalDynamicSetUriPath reads.
                inputs.Add(new DynamicParameterInfo(item.Value, typeof(string), true, false, i));
                i++;
            }
            mMethods.Add(new DynamicMethodInfo(METHOD_NAME_URI_PATH, inputs.ToArray(), typeof(string), MemberVisibilityLevel.Automatic));
        }
        /// <summary>
        /// Describes ExecuteWithParameters only when at least one input or output parameter exists.
        /// </summary>
        private void InitializeDynamicExecuteWithParameters()
        {
            if ((InputParameters.Count == 0) && (OutputParameters.Count == 0))
            {
                return;
            }
            List<DynamicParameterInfo> inputs = new List<DynamicParameterInfo>();
            int i = 0;
            // The argument layout is fixed here and relied on by
            // InternalDynamicExecuteWithParameters: inputs first, then outputs, then statusCode
            // and responseBody as the last two.
            foreach (RESTClientParameter item in InputParameters)
            {
                inputs.Add(new DynamicParameterInfo(item.Key, typeof(string), true, false, i));
                i++;
            }
            foreach (RESTClientParameter item in OutputParameters)
            {
                inputs.Add(new DynamicParameterInfo(item.Key, typeof(string), false, true, i));
                i++;
            }
            // With 2 inputs and 1 output the positions are 0 and 1 for inputs, 2 for the output, 3
            // for statusCode and 4 for responseBody.
            inputs.Add(new DynamicParameterInfo(PARAMETER_NAME_STATUS_CODE, typeof(int), false, true, i++));
            inputs.Add(new DynamicParameterInfo(PARAMETER_NAME_RESPONSE_BODY, typeof(string), false, true, i++));

            mMethods.Add(new DynamicMethodInfo(METHOD_NAME_EXECUTE, inputs.ToArray(), typeof(bool), MemberVisibilityLevel.Automatic));
        }

        /// <summary>
        /// Describes SetUriQueryWithParameters with one string input per query parameter,
        /// positioned in list order.
        /// </summary>
        private void InitializeDynamicSetUriQueryWithParameters()
        {
            if (UriQueryParameters.Count == 0)
            {
                return;
            }
            List<DynamicParameterInfo> inputs = new List<DynamicParameterInfo>();
            int i = 0;
            foreach (RESTClientParameter item in UriQueryParameters)
            {
                inputs.Add(new DynamicParameterInfo(item.Key, typeof(string), true, false, i));
                i++;
            }

            mMethods.Add(new DynamicMethodInfo(METHOD_NAME_URI_QUERY, inputs.ToArray(), typeof(string), MemberVisibilityLevel.Automatic));
        }

        /// <summary>
        /// Names of the generated methods and output parameters; InvokeMethod dispatches on the
        /// same constants the descriptions are built with.
        /// </summary>
        const string METHOD_NAME_URI_QUERY = "SetUriQueryWithParameters";
        const string METHOD_NAME_EXECUTE = "ExecuteWithParameters";
        const string METHOD_NAME_URI_PATH = "SetUriPathWithParameters";
        const string PARAMETER_NAME_STATUS_CODE = "statusCode";
        const string PARAMETER_NAME_RESPONSE_BODY = "responseBody";

        #region Internal

        /// <summary>
        /// Runs the generated ExecuteWithParameters call: leading arguments supply input values by
        /// position, and output, status and body values are written back into the same array.
        /// </summary>
        private bool InternalDynamicExecuteWithParameters(object[] parameters)
        {
            try
            {
                int i = 0;
                List<RESTClientParameter> inputs = new List<RESTClientParameter>();
                // Copies the designed keys with the call's values, so the stored InputParameters
                // values are not changed by the call.
                foreach (RESTClientParameter item in mInputs)
                {
                    string value = string.Empty;
                    if (parameters[i] != null)
                    {
                        // A non-string argument becomes a null value, while a null argument
                        // becomes an empty string.
                        value = parameters[i] as string;
                    }

                    inputs.Add(new RESTClientParameter() { Key = item.Key, Value = value });
                    i++;
                }

                HttpContent requestContent = GenerateRequestBody(inputs);
                HttpResponseMessage responseMessage = InternalExecuteRequest(ServerUriFull, requestContent);
                var content = responseMessage.Content.ReadAsStringAsync().Result;

                // Outputs are filled only on a 2xx status; otherwise their slots keep whatever the
                // caller passed in.
                if (responseMessage.IsSuccessStatusCode)
                {
                    // The body must be a JSON object; any other content throws, which is caught
                    // below and reported as a false result with the message in the responseBody
                    // slot.
                    JToken jObject = JObject.Parse(content);
                    foreach (RESTClientParameter item in mOutputs)
                    {
                        // SelectToken evaluates the Key as a Newtonsoft JSON path, so
                        // "data.items[0].id" reads a nested value; a path that finds nothing
                        // yields null.
                        parameters[i] = jObject.SelectToken(item.Key)?.ToString();
                        i++;
                    }
                }

                // Status and body are written to the last two slots regardless of the number of
                // inputs and outputs, matching the layout built in
                // InitializeDynamicExecuteWithParameters.
                parameters[parameters.Length - 2] = (int)responseMessage.StatusCode;
                parameters[parameters.Length - 1] = content;

                return responseMessage.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.RUNTIME, "RestClient.InternalDynamicExecuteWithParameters - Exception thrown while executing method.");
                Diagnostic.PublishException(ex);
                // On failure only the responseBody slot is set; the statusCode slot is left as
                // passed in.
                parameters[parameters.Length - 1] = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Builds and stores the query string from the call's arguments, one per query parameter in
        /// list order; returns an empty string without changing UriQueryString when no query
        /// parameters exist.
        /// </summary>
        private string InternalDynamicSetUriQueryWithParameters(object[] parameters)
        {
            if (mUriQueries.Count == 0)
            {
                return string.Empty;
            }

            int i = 0;
            string query = string.Empty;
            foreach (RESTClientParameter item in mUriQueries)
            {
                string value = string.Empty;
                if (parameters[i] != null)
                {
                    value = parameters[i] as string;
                }

                // Only values are escaped, keys are written as typed; key "q" with argument "a b"
                // gives "q=a%20b&", and the trailing ampersand is trimmed after the loop.
                query += $"{item.Key}={Uri.EscapeDataString(value ?? string.Empty)}&";
                i++;
            }
            UriQueryString = query.TrimEnd('&');
            return UriQueryString;
        }

        /// <summary>
        /// Substitutes each {variable} in the designed path with the argument at the same position
        /// and stores the result as the processed path that ServerUriPath then reports.
        /// </summary>
        private string InternalDynamicSetUriPath(object[] parameters)
        {
            Regex regex = new Regex(URI_PATH_VAR_REGEX);
            MatchCollection mathes = regex.Matches(mUriPath);
            if (mathes.Count == 0)
            {
                // With no variables the designed path is returned and any earlier processed path
                // is left as it was.
                return mUriPath;
            }

            mUriPathProcessed = mUriPath;
            // Matches are applied from last to first, so the Index of each earlier match still
            // points into unchanged text even when a replacement differs in length from its
            // placeholder.
            for (int i = mathes.Count - 1; i >= 0; i--)
            {
                Match item = mathes[i];
                mUriPathProcessed = mUriPathProcessed.Replace(item.Index, item.Length, parameters[i] as string);
            }
            return mUriPathProcessed;
        }

        /// <summary>
        /// Chooses the body format from ContentType; only JSON and form-url-encoded are supported,
        /// and any other value throws NotSupportedException, which the public callers catch and
        /// report as a failed request.
        /// </summary>
        private HttpContent GenerateRequestBody(List<RESTClientParameter> inputs)
        {
            switch (ContentType)
            {
                case HTTP_CONTENT_JSON:
                    {
                        return GenerateJsonContent(inputs);
                    }
                case HTTP_CONTENT_FORM_URL:
                    {
                        return GenerateUrlEncodedContent(inputs);
                    }
                default:
                    {
                        throw new NotSupportedException("ContentType");
                    }
            }
        }

        /// <summary>
        /// Sends each input as a form field; Dictionary.Add throws on a repeated key, so duplicate
        /// keys make the request fail.
        /// </summary>
        private FormUrlEncodedContent GenerateUrlEncodedContent(List<RESTClientParameter> inputs)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (RESTClientParameter item in inputs)
            {
                parameters.Add(item.Key, item.Value);
            }
            return new FormUrlEncodedContent(parameters.ToList());
        }

        /// <summary>
        /// Builds a JSON object in which dotted keys become nested objects, so inputs
        /// "user.name"="Ann" and "user.age"="5" produce {"user":{"name":"Ann","age":"5"}}; all
        /// values are written as strings.
        /// </summary>
        private StringContent GenerateJsonContent(List<RESTClientParameter> inputs)
        {
            Dictionary<string, object> obj = new Dictionary<string, object>();

            List<string> nestedKeys = new List<string>();
            #region Item[0].Item
            // Marks every key that extends another key by a dot, such as "a.b" when "a" also
            // exists; marked keys are left out so a plain value and a nested object never compete
            // for the same name.
            for (int i = 0; i < inputs.Count; i++)
            {
                for (int j = 0; j < inputs.Count; j++)
                {
                    if (i != j && inputs[i].Key.StartsWith(inputs[j].Key + "."))
                    {
                        nestedKeys.Add(inputs[i].Key);
                        break;
                    }
                }
            }
            foreach (RESTClientParameter item in inputs)
            {
                if (!nestedKeys.Contains(item.Key))
                {
                    List<String> split = item.Key.Split('.').ToList<string>();
                    // Empty segments are dropped, so "a..b" nests the same way as "a.b".
                    split.RemoveAll(x => x.Equals(string.Empty));
                    if (split.Count <= 1)
                    {
                        // Keys with at most one non-empty segment are stored under the full
                        // original key text.
                        obj[item.Key] = item.Value;
                    }
                    else
                    {
                        Dictionary<string, object> currentObject = obj;
                        int index = 0;
                        foreach (string el in split)
                        {
                            if (index == (split.Count - 1))
                            {
                                currentObject[el] = item.Value;
                                break;
                            }

                            // Intermediate objects are created on first use and reused by later
                            // keys that share the same prefix.
                            if (!currentObject.ContainsKey(el))
                            {
                                currentObject[el] = new Dictionary<string, object>();
                            }

                            currentObject = currentObject[el] as Dictionary<string, object>;
                            index++;
                        }
                    }
                }
            }
            #endregion

            string json = string.Empty;
            // With no inputs the body is an empty string rather than "{}", still labelled as JSON.
            if (obj.Count > 0)
            {
                json = JsonConvert.SerializeObject(obj);
            }

            return new StringContent(json, Encoding.UTF8, HTTP_CONTENT_JSON);
        }

        /// <summary>
        /// Builds the query string from the stored UriQueryParameters values; keys are not escaped
        /// and values are, and an empty list gives an empty string.
        /// </summary>
        private string GenerateUriQueryString()
        {
            if (mUriQueries.Count == 0)
            {
                return string.Empty;
            }

            string value = string.Empty;
            foreach (RESTClientParameter item in mUriQueries)
            {
                value += $"{item.Key}={Uri.EscapeDataString(item.Value ?? string.Empty)}&";
            }

            return value.TrimEnd('&');
        }

        protected string UrlCombine(string uri1, string uri2)
        {
            if (string.IsNullOrWhiteSpace(uri1) && string.IsNullOrWhiteSpace(uri2))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(uri1))
            {
                return uri2;
            }

            if (string.IsNullOrWhiteSpace(uri2))
            {
                return uri1;
            }

            uri1 = uri1.TrimEnd('/');
            uri2 = uri2.TrimStart('/');

            return $"{uri1}/{uri2}";
        }

        protected string AddQueryStringtoUri(string uri)
        {
            if (string.IsNullOrWhiteSpace(UriQueryString))
            {
                return uri;
            }

            return uri.TrimEnd('?') + "?" + UriQueryString.TrimStart('?');
        }
        #endregion

        #region Virtual Methods
        /// <summary>
        /// Transport hook used by every send path; the base throws, so a derived class must
        /// override it to perform the request.
        /// </summary>
        protected virtual HttpResponseMessage InternalExecuteRequest(string url, HttpContent content)
        {
            throw new NotImplementedException();
        }

        #endregion 
    }
}
