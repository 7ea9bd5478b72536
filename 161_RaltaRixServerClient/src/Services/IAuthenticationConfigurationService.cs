/*
 * Declares the factory methods that build authentication configurations: a basic configuration
 * from a user name and password held as SecureString, and identity-provider configurations for an
 * STS with SAML, a certificate from a named store, and provider and technology pairs. Callers
 * choose the method that matches their sign-in scheme.
 */
using System;
using Torrovio.Authentication.Configurations;
using System.Security;

namespace RaltaRix.Server.Client.Services
{
    public interface IAuthenticationConfigurationService
    {
        #region Methods


        BasicConfiguration GetBasicConfiguration(SecureString userName, SecureString password, Uri proxyUri);

        IdpConfiguration GetIdpStsSamlConfiguration(
            string stsUrl,
            string stsProxy,
            string oAuthUrl,
            Uri oAuthProxy,
            string wsTrustVersion
           );

        IdpConfiguration GetIdpRmCertConfiguration
        (
          string baseUrl,
          Uri proxyUri,
          string identity,
          string certName,
          string storeName,
          string storeLocation
        );

        IdpConfiguration GetIdpConfiguration(
            IdpProvider provider,
            IdpTechnology technology,
            string oauthServerUrl,
            Uri oauthServerProxy,
            string idpServerUrl,
            Uri idpServerProxy
        );


        /// <summary>
        /// Takes the same parameters as GetIdpConfiguration and returns the same type; only the
        /// method name sets the two apart.
        /// </summary>
        IdpConfiguration GetIdpEntraIdConfiguration(
            IdpProvider provider,
            IdpTechnology technology,
            string oauthServerUrl,
            Uri oauthServerProxy,
            string idpServerUrl,
            Uri idpServerProxy
        );
        #endregion
    }
}
