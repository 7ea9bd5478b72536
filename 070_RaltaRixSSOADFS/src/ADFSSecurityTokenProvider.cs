/*
 * Requests a SAML 2.0 token from a WS-Trust security token service over an HTTPS binding and hands
 * back the token's XML. Issue checks its URLs, builds the channel factory, optionally overrides
 * the web proxy, shapes an Issue request for WS-Trust 1.3 or February 2005, sends it synchronously
 * and reports whether the server answered. WsSecurityBehavior is attached to the factory's
 * endpoint before the channel is created, so its WsSecurityInspector sees each reply and drops the
 * WS-Security header before the token is read. Errors raised while sending the request are traced
 * and published, and Issue returns false instead of throwing them.
 */
using Microsoft.IdentityModel.Protocols.WsTrust;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using System;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Federation;
using System.ServiceModel.Security;
using WSTrustChannelFactory = System.ServiceModel.Federation.WSTrustChannelFactory;

namespace RaltaRix.SSO.ADFS
{
    [Torrovio.RaltaRix.Service(typeof(ISecurityTokenProvider), 
        Torrovio.RaltaRix.ServiceType.Local,
        Torrovio.RaltaRix.SupportedContainers.Runtime | Torrovio.RaltaRix.SupportedContainers.Designer | Torrovio.RaltaRix.SupportedContainers.Server | Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class AdfsSamlTokenProvider : ISecurityTokenProvider
    {
        /// <summary>
        /// Key type for the February 2005 request, asking the service to issue a token with no
        /// proof key.
        /// </summary>
        private const String WST_FEB2005_KEY_TYPE_NO_PROOF_KEY =
            "http://schemas.xmlsoap.org/ws/2005/05/identity/NoProofKey";

        private const string WST_FEB2005_TOKEN_TYPE_SAML20 =
            "urn:oasis:names:tc:SAML:2.0:assertion";

        private const string WST_13_REQUEST_TYPE_ISSUE =
            "http://docs.oasis-open.org/ws-sx/ws-trust/200512/Issue";

        private const string WST_13_TOKEN_TYPE_SAML20 =
            "http://docs.oasis-open.org/wss/oasis-wss-saml-token-profile-1.1#SAMLV2.0";

        /// <summary>
        /// Key type for the WS-Trust 1.3 request, asking for a bearer token.
        /// </summary>
        private const string WST_13_KEY_TYPE_BEARER =
            "http://docs.oasis-open.org/ws-sx/ws-trust/200512/Bearer";

        /// <summary>
        /// Sentinel proxy value, matched without regard to case, that turns off every proxy instead
        /// of naming one.
        /// </summary>
        private const string DISABLE_DEFAULT_PROXY_VALUE = "none";

        /// <summary>
        /// Returns true only when a token with non-blank XML comes back. serverResponded tells
        /// callers whether the service answered at all, so a false result can mean a rejected
        /// request rather than an unreachable host.
        /// </summary>
        public bool Issue(string stsUrl, string relyingPartyUrl, string proxyUrl, string wsTrustVersion, out bool serverResponded, out string securityTokenXml)
        {
            if (string.IsNullOrWhiteSpace(stsUrl))
            {
                throw new ArgumentNullException(nameof(stsUrl));
            }

            if (string.IsNullOrWhiteSpace(relyingPartyUrl))
            {
                throw new ArgumentNullException(nameof(relyingPartyUrl));
            }

            // The out values get defaults before any early return, so every false result leaves
            // securityTokenXml null.
            serverResponded = false;
            securityTokenXml = null;

            // Transport security means the STS address must use https.
            var proxyBinding = new WSHttpBinding(SecurityMode.Transport);
            // The endpoint behavior has to be added before CreateTrustChannel runs, or the
            // inspector would not be part of the channel's runtime.
            var securityTokenService = new WSTrustChannelFactory(proxyBinding, new EndpointAddress(stsUrl));
            // Task 83594439: Remove Unused and Incompatible Security Headers from the Reply.
            securityTokenService.Endpoint.EndpointBehaviors.Add(new WsSecurityBehavior());

            Diagnostic.TraceInfo(TraceCategory.OSS, $"Requesting SAML token. STS: '{stsUrl}', Relying Party: '{relyingPartyUrl}', STS Proxy: '{proxyUrl}'.");

            // A blank proxyUrl leaves the binding's proxy settings at their defaults.
            if (!string.IsNullOrWhiteSpace(proxyUrl))
            {
                if (securityTokenService.Endpoint.Binding is WSHttpBindingBase)
                {
                    // For example, "NONE" clears both the system proxy and any explicit address,
                    // so the request goes direct.
                    if (DISABLE_DEFAULT_PROXY_VALUE.Equals(proxyUrl, StringComparison.OrdinalIgnoreCase))
                    {
                        ((WSHttpBindingBase)securityTokenService.Endpoint.Binding).UseDefaultWebProxy = false;

                        ((WSHttpBindingBase)securityTokenService.Endpoint.Binding).ProxyAddress = null;

                        Diagnostic.TraceVerbose(TraceCategory.OSS, "Disabled default proxy for requesting SAML token from STS.");
                    }
                    // Only if positive statement (explicit proxy available), configure proxy details
                    else
                    {
                        ((WSHttpBindingBase)securityTokenService.Endpoint.Binding).UseDefaultWebProxy = false;
                        ((WSHttpBindingBase)securityTokenService.Endpoint.Binding).ProxyAddress = new Uri(proxyUrl);
                        Diagnostic.TraceVerbose(TraceCategory.OSS, $"Successfully set proxy '{proxyUrl}' for requesting SAML token from STS");
                    }
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.OSS, "STS proxy address not set. Endpoint binding is not HTTP binding.");
                }
            }

            WsTrustRequest trustRequest;
            // Only the exact text "WsTrust13", in any letter case, selects WS-Trust 1.3. Null,
            // blank or any other value, including one with extra spaces, falls through to February
            // 2005.
            if ("WsTrust13".Equals(wsTrustVersion, StringComparison.InvariantCultureIgnoreCase))
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, "STS token request WS-Trust version 'Trust13'.");

                // The 1.3 branch pairs the 1.3 Issue action with the bearer key type and the
                // token-profile SAML 2.0 URI.
                trustRequest = new WsTrustRequest(WST_13_REQUEST_TYPE_ISSUE)
                {
                    AppliesTo = new Microsoft.IdentityModel.Protocols.WsPolicy.AppliesTo(
                    new Microsoft.IdentityModel.Protocols.WsAddressing.EndpointReference(relyingPartyUrl)),
                    KeyType = WST_13_KEY_TYPE_BEARER,
                    TokenType = WST_13_TOKEN_TYPE_SAML20,
                    WsTrustVersion = WsTrustVersion.Trust13
                };
            }
            else
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, "STS token request WS-Trust version 'TrustFeb2005'.");

                // The February 2005 branch uses that version's Issue action, the no-proof-key type
                // and the plain SAML 2.0 assertion URN.
                trustRequest = new WsTrustRequest(WsTrustActions.TrustFeb2005.Issue)
                {
                    AppliesTo = new Microsoft.IdentityModel.Protocols.WsPolicy.AppliesTo(
                    new Microsoft.IdentityModel.Protocols.WsAddressing.EndpointReference(relyingPartyUrl)),
                    KeyType = WST_FEB2005_KEY_TYPE_NO_PROOF_KEY,
                    TokenType = WST_FEB2005_TOKEN_TYPE_SAML20,
                    WsTrustVersion = WsTrustVersion.TrustFeb2005
                };
            }

            // Logs wsTrustVersion exactly as passed, so a null shows as empty even though the
            // February 2005 request was built.
            Diagnostic.TraceInfo(TraceCategory.OSS, $"Successfully prepared WS-Trust request. Version: '{wsTrustVersion}', Request Type: '{trustRequest.RequestType}', Key Type: '{trustRequest.KeyType}', Token Type: '{trustRequest.TokenType}'.");

            GenericXmlSecurityToken securityToken;
            try
            {
                var trustChannel = securityTokenService.CreateTrustChannel();
                // Blocks on the async call. The "as" cast turns a token of any other type into
                // null, which the check below reports as an empty token.
                securityToken = trustChannel.IssueAsync(trustRequest).GetAwaiter().GetResult() as GenericXmlSecurityToken;
                Diagnostic.TraceVerbose(TraceCategory.OSS, "Successfully received STS response.");
                // Set only after IssueAsync has returned, so any failure before this point leaves
                // it false.
                serverResponded = true;
            }
            catch (MessageSecurityException exception)
            {
                // A message security failure is counted as the server having answered, unlike the
                // general catch below.
                serverResponded = true;
                Diagnostic.TraceError(TraceCategory.OSS, "Error while requesting token from server.");
                Diagnostic.PublishException(exception);
                return false;
            }

            catch (Exception exception)
            {
                // Any other exception, for example a connection failure, leaves serverResponded
                // false.
                Diagnostic.TraceError(TraceCategory.OSS, "Error while requesting token from server.");
                Diagnostic.PublishException(exception);
                return false;
            }

            // Reached with serverResponded true, so a null or blank token is reported as a bad
            // answer, not as no answer.
            if (securityToken == null || string.IsNullOrWhiteSpace(securityToken.TokenXml.OuterXml))
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"STS server responded with empty security token. URL: '{stsUrl}'.");
                return false;
            }

            securityTokenXml = securityToken.TokenXml.OuterXml;
            return true;
        }
    }

    /// <summary>
    /// The Class that will implement the IEndpointBehavior interface.
    /// </summary>
    /// <remarks>
    /// Description: Add the custom Message Inspector to the runtime
    /// and intercept the SOAP request/response.
    /// </remarks>
    public class WsSecurityBehavior : IEndpointBehavior
    {
        /// <summary>
        /// One inspector instance is created per behavior and added to every client runtime the
        /// behavior is applied to.
        /// </summary>
        private readonly WsSecurityInspector mInspector;

        public WsSecurityBehavior()
        {
            mInspector = new WsSecurityInspector();
        }

        /// <summary>
        /// Nothing is needed from the binding parameters, so this hook is left empty.
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint,
            BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint,
            ClientRuntime clientRuntime)
        {
            // Registering the inspector here makes AfterReceiveReply run for every reply on this
            // client endpoint.
            clientRuntime.ClientMessageInspectors.Add(mInspector);

            Diagnostic.TraceVerbose(TraceCategory.OSS, "WsSecurityBehavior: Successfully added custom inspector to AdfsSamlTokenProvider.");
        }

        /// <summary>
        /// Used on the client side only, so there is nothing to hook into the dispatcher.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint,
               EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
    /// <summary>
    /// Task 83594439: Remove unused and incompatible security headers from the reply.
    /// </summary>
    public class WsSecurityInspector : IClientMessageInspector
    {
        /// <summary>
        /// Requests pass through unchanged, and the null correlation state is not used by
        /// AfterReceiveReply.
        /// </summary>
        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, IClientChannel channel)
        {
            return null;
        }

        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            Diagnostic.TraceVerbose(TraceCategory.OSS, "WsSecurityInspector: Reply received for AdfsSamlTokenProvider request.");

            // Matches a header by both name and the WS-Security 1.0 namespace. A Security header
            // in any other namespace is left alone.
            int index = reply.Headers.FindHeader("Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            // With no such header the reply is passed on untouched.
            if (index == -1)
            {
                Diagnostic.TraceVerbose(TraceCategory.OSS, "WsSecurityInspector: Security header not found in reply message.");

                return;
            }

            // The header is removed from the reply before the client processes the token, so it is
            // never handled there.
            reply.Headers.RemoveAt(index);

            Diagnostic.TraceVerbose(TraceCategory.OSS, "WsSecurityInspector: Unused/incompatible security header removed from reply message before processing token.");
        }
    }
}
