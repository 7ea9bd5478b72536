namespace Torrovio.Authentication.Configurations.Models
{
    /// <summary>
    /// The IdP client details the server hands out for an OIDC sign-in.
    /// </summary>
    public class ClientDetailsResponseModel
    {
        public string ClientId { get; set; }

        /// <summary>
        /// Entra ID tenant.
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// Authority (issuer) of the IdP.
        /// </summary>
        public string IssuerUri { get; set; }

        /// <summary>
        /// Proxy to reach the issuer through; blank for none.
        /// </summary>
        public string IssuerProxyUri { get; set; }

        public string RedirectUri { get; set; }

        /// <summary>
        /// Space-delimited scopes.
        /// </summary>
        public string Scope { get; set; }
    }
}
