namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// Technology used with an <see cref="IdpProvider"/>. The names are the technology values
    /// stored in the IdP server configuration, parsed ignoring case.
    /// </summary>
    public enum IdpTechnology
    {
        /// <summary>
        /// WS-Trust February 2005.
        /// </summary>
        WsTrustFeb2005,

        /// <summary>
        /// WS-Trust 1.3.
        /// </summary>
        WsTrust13,

        /// <summary>
        /// Client certificate.
        /// </summary>
        Certificate,

        /// <summary>
        /// OIDC authorization code flow.
        /// </summary>
        OidcAuthorizationCode
    }
}
