using System;

namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// Configuration for a token from an identity provider.
    /// </summary>
    public class IdpConfiguration : AuthenticationConfiguration
    {
        public IdpProvider ProviderType { get; set; }

        public IdpTechnology ProviderTechnology { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        /// <summary>
        /// OAuth2 grant type of the token request, e.g. "urn:ietf:params:oauth:grant-type:saml2-bearer".
        /// </summary>
        public string GrantType { get; set; }

        /// <summary>
        /// Assertion sent with the grant (a SAML token or an access token).
        /// </summary>
        public string Assertion { get; set; }

        public string IdentityProviderUrl { get; set; }

        public Uri IdentityProviderProxy { get; set; }

        /// <summary>
        /// Window that owns an interactive sign-in.
        /// </summary>
        public IntPtr ParentWindowHandle { get; set; }
    }
}
