/*
 * Builds the authentication configuration objects a client uses to sign in: basic credentials, an
 * STS/ADFS SAML bearer setup, a certificate-based RobotManager setup, and generic or Entra ID IdP
 * setups. Each public method checks its required arguments, fills one configuration object and
 * returns it. The STS path first asks the injected token provider for a SAML token, then pulls a
 * client ID and secret out of the token's Attribute elements. The certificate path picks an
 * unattended robot identity when RPA is enabled. Otherwise it describes the signed-in Windows
 * user, from Active Directory on a domain-joined machine or from the local identity. The service
 * holds no state beyond its two injected dependencies.
 */
using RaltaRix.SSO.ADFS;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Xml;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Torrovio.Authentication;
using Torrovio.Authentication.Configurations;
using Torrovio.Core.Shared.Services;

namespace RaltaRix.Server.Client.Services
{
    /// <summary>
    /// Registered as transient, so each resolution gets a fresh instance; nothing is kept between
    /// calls in any case.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IAuthenticationConfigurationService), Torrovio.RaltaRix.ServiceType.Transient, Torrovio.RaltaRix.SupportedContainers.Runtime | Torrovio.RaltaRix.SupportedContainers.Designer | Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class AuthenticationConfigurationService : IAuthenticationConfigurationService
    {
        /// <summary>
        /// Issues the SAML token, used only by the STS path.
        /// </summary>
        private readonly ISecurityTokenProvider mSecurityTokenProvider;
        /// <summary>
        /// Supplies the window handle that is attached only to Entra ID configurations.
        /// </summary>
        private readonly IMainWindowService mMainWindowService;

        /// <summary>
        /// Constructor for AuthenticationConfigurationService.
        /// </summary>
        /// <param name="securityTokenProvider">ADFS security token provider for acquiring SAML token.</param>
        /// <param name="mainWindowService">For Entra ID, need to provide the parent window to the OS browser.</param>
        public AuthenticationConfigurationService(ISecurityTokenProvider securityTokenProvider, IMainWindowService mainWindowService)
        {
            mSecurityTokenProvider = securityTokenProvider;
            mMainWindowService = mainWindowService;
        }
        /// <inheritdoc cref="IAuthenticationConfigurationService.GetBasicConfiguration"/>
        public BasicConfiguration GetBasicConfiguration(SecureString userName, SecureString password, Uri proxyUri)
        {
            // An empty SecureString is rejected like null, with ArgumentNullException in both
            // cases. The password and proxy are passed through unchecked, so either may be null.
            if (userName == null || userName.Length == 0)
            {
                throw new ArgumentNullException(nameof(userName));
            }

            return new BasicConfiguration
            {
                UserName = userName,
                Password = password,
                ServerProxy = proxyUri
            };
        }
        /// <inheritdoc cref="IAuthenticationConfigurationService.GetIdpStsSamlConfiguration"/>
        public IdpConfiguration GetIdpStsSamlConfiguration(string stsUrl, string stsProxy, string oAuthUrl, Uri oAuthProxy,
            string wsTrustVersion)
        {
            // Whitespace-only values count as missing; stsProxy is optional and is not checked.
            if (string.IsNullOrWhiteSpace(stsUrl))
            {
                throw new ArgumentNullException(nameof(stsUrl));
            }
            if (string.IsNullOrWhiteSpace(oAuthUrl))
            {
                throw new ArgumentNullException(nameof(oAuthUrl));
            }
            if (string.IsNullOrWhiteSpace(wsTrustVersion))
            {
                throw new ArgumentNullException(nameof(wsTrustVersion));
            }

            // The token request happens before any fields are set, so a failure here throws
            // ApplicationException and no partial configuration is returned.
            var samlTokenRequestCfg = RequestSamlTokenViaSts(stsUrl, stsProxy, oAuthUrl, wsTrustVersion);
            if (samlTokenRequestCfg == null)
            {
                throw new ApplicationException("Failed to create IdP configuration for STS/ADFS authentication.");
            }

            samlTokenRequestCfg.ProviderType = IdpProvider.Sts;
            // A version string that is not an IdpTechnology member falls back to WsTrust13 instead
            // of failing, while a value such as "WsTrust13" parses directly. The same raw string
            // was already passed to the token provider unchanged.
            samlTokenRequestCfg.ProviderTechnology = Enum.TryParse(wsTrustVersion, out IdpTechnology adfsTech)
                ? adfsTech : IdpTechnology.WsTrust13;
            // The OAuth URL and proxy become the server endpoint; the STS URL is used only to
            // obtain the token.
            samlTokenRequestCfg.ServerUrl = oAuthUrl;
            samlTokenRequestCfg.ServerProxy = oAuthProxy;

            return samlTokenRequestCfg;
        }

        /// <inheritdoc cref="IAuthenticationConfigurationService.GetIdpRmCertConfiguration"/>
        public IdpConfiguration GetIdpRmCertConfiguration(string baseUrl, Uri proxyUri, string identity, string certName,
            string storeName, string storeLocation)
        {
            // Unlike the STS method, these checks use IsNullOrEmpty, so a whitespace-only value
            // passes; proxyUri and identity are not checked.
            if (string.IsNullOrEmpty(baseUrl))
            {
                throw new ArgumentNullException(nameof(baseUrl));
            }
            if (string.IsNullOrEmpty(certName))
            {
                throw new ArgumentNullException(nameof(certName));
            }
            if (string.IsNullOrEmpty(storeName))
            {
                throw new ArgumentNullException(nameof(storeName));
            }
            if (string.IsNullOrEmpty(storeLocation))
            {
                throw new ArgumentNullException(nameof(storeLocation));
            }

            RobotManagerConfiguration robotConfig;
            // In RPA mode the caller's identity becomes the client ID, and the stored client ID,
            // if any, becomes the registration operator; the registration ID read alongside it is
            // not used here.
            if (RaltaRixServerHelper.IsRpaEnabled)
            {
                RpaCredentialsHelper.ReadRpaCredentials(out var rpaClientId, out var rpaRegistrationId);
                robotConfig = new UnattendedRobotConfiguration
                {
                    ClientId = identity,
                    RegistrationOperatorId = rpaClientId?.FromSecureString(),
                };
            }
            else
            {
                // A failed domain check returns false, so any error there also leads to the
                // local-user path.
                robotConfig = IsDomainJoined() ? GetDomainUserConfig() : GetLocalUserConfig();
            }
            // The common certificate settings are applied after the branch, so both robot
            // configuration types get the same values; invalid certificates are always disallowed
            // on this path.
            robotConfig.ProviderType = IdpProvider.RobotManager;
            robotConfig.ProviderTechnology = IdpTechnology.Certificate;
            robotConfig.ServerUrl = baseUrl;
            robotConfig.ServerProxy = proxyUri;
            robotConfig.CertificateIdentifier = certName;
            robotConfig.CertificateStoreName = storeName;
            robotConfig.CertificateStoreLocation = storeLocation;
            robotConfig.AllowInvalidCertificates = false;

            return robotConfig;
        }

        /// <inheritdoc cref="IAuthenticationConfigurationService.GetIdpConfiguration"/>
        public IdpConfiguration GetIdpConfiguration(IdpProvider provider, IdpTechnology technology, string oauthServerUrl,
            Uri oauthServerProxy, string idpServerUrl, Uri idpServerProxy)
        {
            if (string.IsNullOrWhiteSpace(oauthServerUrl))
            {
                throw new ArgumentNullException(nameof(oauthServerUrl));
            }

            var agentConfig = new IdpConfiguration
            {
                ProviderType = provider,
                ProviderTechnology = technology,
                ServerUrl = oauthServerUrl,
                ServerProxy = oauthServerProxy,
                IdentityProviderUrl = idpServerUrl,
                IdentityProviderProxy = idpServerProxy
            };

            return agentConfig;
        }

        /// <summary>
        /// Same as GetIdpConfiguration, including its check on oauthServerUrl, plus the main window
        /// handle the OS browser needs as its parent.
        /// </summary>
        public IdpConfiguration GetIdpEntraIdConfiguration(IdpProvider provider, IdpTechnology technology, string oauthServerUrl,
            Uri oauthServerProxy, string idpServerUrl, Uri idpServerProxy)
        {
            var agentConfig = GetIdpConfiguration(provider, technology, oauthServerUrl, oauthServerProxy, idpServerUrl, idpServerProxy);
            agentConfig.ParentWindowHandle = mMainWindowService.MainWindowHandle;

            return agentConfig;
        }

        /// <summary>
        /// Retrieve SAML token via STS request and read client ID and secret from it.
        /// </summary>
        private IdpConfiguration RequestSamlTokenViaSts(string stsUrl, string stsProxy, string relyingPartyUrl, string wsTrustVersion)
        {
            Diagnostic.TraceInfo(TraceCategory.OSS, $"{nameof(AuthenticationConfigurationService)}.{nameof(this.RequestSamlTokenViaSts)}: Start requesting SAML token from '{stsUrl}'.");
            // Issue reports success through its return value and hands back the token as an XML
            // string; useClientProxy is received but not used here.
            var success = mSecurityTokenProvider.Issue(stsUrl, relyingPartyUrl, stsProxy, wsTrustVersion, out var useClientProxy, out var samlToken);

            if (!success)
            {
                Diagnostic.TraceError(TraceCategory.OSS, $"{nameof(AuthenticationConfigurationService)}.{nameof(this.RequestSamlTokenViaSts)}: Failed to retrieve SAML token from '{stsUrl}'.");
                return null;
            }

            Diagnostic.TraceVerbose(TraceCategory.OSS, $"{nameof(AuthenticationConfigurationService)}.{nameof(this.RequestSamlTokenViaSts)}: Successfully retrieved SAML token from '{stsUrl}'.");

            var clientId = string.Empty;
            var clientSecret = string.Empty;
            // The whole token XML is Base64-encoded from its UTF-8 bytes to form the assertion for
            // the saml2-bearer grant, independent of the attribute parsing below.
            var samlTokenEncoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(samlToken));

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(samlToken);
            // Matching is by element name, so every Attribute element anywhere in the token is
            // visited, and a later match overwrites an earlier one.
            var attributeNodes = xmlDoc.GetElementsByTagName("Attribute");
            foreach (XmlNode attributeNode in attributeNodes)
            {
                // parse client Id
                var nameAttribute = attributeNode.Attributes?["Name"]?.Value;
                // The value is taken from the text of the first child node; attributes with no
                // name or no value are skipped.
                var attributeText = attributeNode.FirstChild?.InnerText;
                if (string.IsNullOrEmpty(nameAttribute) || string.IsNullOrEmpty(attributeText))
                {
                    continue;
                }

                // Names are matched by substring, so a name ending in ClientId matches. A name
                // containing both markers counts as the client ID because this test comes first.
                // If neither marker is found, both values stay empty.
                if (nameAttribute.Contains("ClientId"))
                {
                    clientId = attributeText;
                }
                else if (nameAttribute.Contains("ClientToken"))
                {
                    clientSecret = attributeText;
                }
            }

            var samlCfg = new IdpConfiguration
            {
                ClientId = clientId,
                ClientSecret = clientSecret,
                Assertion = samlTokenEncoded,
                GrantType = "urn:ietf:params:oauth:grant-type:saml2-bearer"
            };

            return samlCfg;
        }

        /// <summary>
        /// Check if domain join machine, by cationg the <see cref="IPGlobalProperties.DomainName"/>.
        /// </summary>
        private bool IsDomainJoined()
        {
            try
            {
                // A non-empty DNS domain name is taken as domain membership.
                return IPGlobalProperties.GetIPGlobalProperties().DomainName.Length > 0;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceWarning(TraceCategory.OSS, "Failed to check if machine is domain joined.");
                Diagnostic.PublishException(ex);
                return false;
            }
        }
        /// <summary>
        /// Get AD domain use information and groups for building the RM configuration.
        /// </summary>
        /// <returns>The agent configuration containing user information.</returns>
        private AttendedRobotConfiguration GetDomainUserConfig()
        {
            var result = new AttendedRobotConfiguration();
            // The client ID comes from the user principal name, not from the directory lookup
            // below.
            result.ClientId = RaltaRixServerHelper.CurrentUserPrincipalName;
            using (new PrincipalContext(ContextType.Domain))
            using (var user = UserPrincipal.Current)
            {
                result.FullName = user.DisplayName;
                result.FirstName = user.GivenName;
                result.LastName = user.Surname;
                result.EmailAddress = user.EmailAddress;
                result.PhoneNumber = user.VoiceTelephoneNumber;
                // Job title is not exposed by UserPrincipal, so it is read from the underlying
                // directory entry when that entry carries it.
                if (user.GetUnderlyingObject() is DirectoryEntry de && de.Properties.Contains("title"))
                {
                    result.Position = de.Properties["title"].Value as string;
                }

                try
                {
                    // Only group principals are kept, reduced to distinct names. If enumeration
                    // throws, the profile fields set above are still returned and Groups is left
                    // unassigned.
                    result.Groups = user
                        .GetAuthorizationGroups()
                        .OfType<GroupPrincipal>()
                        .Select(g => g.Name)
                        .Distinct()
                        .ToList();
                }
                catch (Exception ex)
                {
                    Diagnostic.TraceWarning(TraceCategory.OSS, "Failed to retrieve user information from domain.");
                    Diagnostic.PublishException(ex);
                }

                return result;
            }
        }
        /// <summary>
        /// Get local user information and groups for building the RM configuration.
        /// </summary>
        /// <returns>The agent configuration containing user information.</returns>
        private AttendedRobotConfiguration GetLocalUserConfig()
        {
            // Only the account name and the Windows identity name are used here, so the first name
            // repeats the user name and the contact fields stay unset.
            var windowsIdentity = WindowsIdentity.GetCurrent();
            return new AttendedRobotConfiguration
            {
                ClientId = Environment.UserName,
                FullName = windowsIdentity.Name,
                FirstName = Environment.UserName,
                Groups = windowsIdentity.Groups?.Select(g =>
                                (g.Translate(typeof(NTAccount)) as NTAccount)?.Value ?? g.Value).ToList() ?? new List<string>()
            };
        }
    }
}
