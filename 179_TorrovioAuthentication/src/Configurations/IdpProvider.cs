namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// Identity provider that issues the token. The names are the provider values stored in the
    /// IdP server configuration ("STS", "RobotManager", "EntraID", "Common"), parsed ignoring case.
    /// </summary>
    public enum IdpProvider
    {
        /// <summary>
        /// Security token service (e.g. ADFS) issuing a SAML token over WS-Trust.
        /// </summary>
        Sts,

        /// <summary>
        /// Robot Manager, signed in with a client certificate.
        /// </summary>
        RobotManager,

        /// <summary>
        /// Microsoft Entra ID, OIDC authorization code.
        /// </summary>
        EntraId,

        /// <summary>
        /// Any OIDC identity provider, authorization code with PKCE.
        /// </summary>
        Common,

        /// <summary>
        /// The Torrovio OAuth2 token endpoint, exchanging an assertion for a Torrovio token.
        /// </summary>
        TorrovioOAuth2
    }
}
