// Stands in for Microsoft.IdentityModel.Protocols.WsTrust.dll: the model of a WS-Trust token request
// (WS-Trust 1.3 and February 2005), with the namespaces and actions of those specifications.
namespace Microsoft.IdentityModel.Protocols.WsAddressing
{
    public class EndpointReference
    {
        public EndpointReference(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; }
    }
}

namespace Microsoft.IdentityModel.Protocols.WsPolicy
{
    using Microsoft.IdentityModel.Protocols.WsAddressing;

    public class AppliesTo
    {
        public AppliesTo(EndpointReference endpointReference)
        {
            EndpointReference = endpointReference;
        }

        public EndpointReference EndpointReference { get; }
    }
}

namespace Microsoft.IdentityModel.Protocols.WsTrust
{
    using Microsoft.IdentityModel.Protocols.WsPolicy;

    /// <summary>A version of WS-Trust: its XML namespace and its Issue action.</summary>
    public class WsTrustVersion
    {
        private WsTrustVersion(string ns, string issueAction)
        {
            Namespace = ns;
            IssueAction = issueAction;
        }

        public static WsTrustVersion TrustFeb2005 { get; } = new WsTrustVersion("http://schemas.xmlsoap.org/ws/2005/02/trust", "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue");
        public static WsTrustVersion Trust13 { get; } = new WsTrustVersion("http://docs.oasis-open.org/ws-sx/ws-trust/200512", "http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue");

        public string Namespace { get; }
        public string IssueAction { get; }
    }

    public static class WsTrustActions
    {
        public static class TrustFeb2005
        {
            public const string Issue = "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue";
        }

        public static class Trust13
        {
            public const string Issue = "http://docs.oasis-open.org/ws-sx/ws-trust/200512/RST/Issue";
        }
    }

    /// <summary>A RequestSecurityToken message.</summary>
    public class WsTrustRequest
    {
        public WsTrustRequest(string requestType)
        {
            RequestType = requestType;
        }

        public string RequestType { get; }
        public AppliesTo AppliesTo { get; set; }
        public string KeyType { get; set; }
        public string TokenType { get; set; }
        public WsTrustVersion WsTrustVersion { get; set; } = WsTrustVersion.Trust13;
    }
}
