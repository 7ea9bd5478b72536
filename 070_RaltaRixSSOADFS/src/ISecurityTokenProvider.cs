/*
 * Contract for requesting a SAML security token from an STS as XML.
 */
namespace RaltaRix.SSO.ADFS
{
    public interface ISecurityTokenProvider
    {
        bool Issue(string stsUrl, string relyingPartyUrl, string proxyUrl, string wsTrustVersion, out bool serverResponded, out string securityTokenXml);
    }
}
