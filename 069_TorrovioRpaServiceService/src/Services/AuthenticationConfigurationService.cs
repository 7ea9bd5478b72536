/*
 * Validates operator credentials for the configured authentication type. When they pass, it stores
 * the matching authentication configuration in the injected options service under that operator
 * type. The registration operator's credentials come from the "RegistrationOperator" entry and the
 * RPA service operator's from a RegistrationRequest; both go through ValidateConfiguration. Basic
 * authentication needs an ID and a password, while IdP is accepted only for
 * IdpProvider.RobotManager with certificate technology. Bad input usually yields false with an
 * error message, but missing certificate settings throw instead.
 */
using Torrovio.Authentication.Configurations;
using Torrovio.Authentication.Services;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Service.Client;
using System;
using System.Security;

namespace Torrovio.RpaService.Service.Services
{
    public class AuthenticationConfigurationService : IAuthenticationConfigurationService
    {
        private readonly IAuthenticationOptionsService mAuthOptionsService;

        public AuthenticationConfigurationService(IAuthenticationOptionsService authOptionsService)
        {
            mAuthOptionsService = authOptionsService;
        }

        /// <summary>
        /// A null request throws; otherwise the request's ID and secure password are checked as the
        /// RPA service operator.
        /// </summary>
        public bool ValidateRpaServiceOperatorConfig(RegistrationRequest request, out string error)
        {
            if (request == null)
            {
                throw new System.ArgumentNullException(nameof(request));
            }

            return ValidateConfiguration(OperatorType.RpaService, request.ServiceOperatorId, request.SecurePassword, out error);
        }

        public bool ValidateRegistrationOperatorConfig(out string error)
        {
            (string operatorId, SecureString securePassword) = CredentialHelper.GetCredentials("RegistrationOperator");

            return ValidateConfiguration(OperatorType.Registration, operatorId, securePassword, out error);
        }

        /// <summary>
        /// Throws rather than returning false. An empty operatorId gives ArgumentNullException even
        /// though it is not null, and a missing registration operator ID or any blank certificate
        /// setting gives ApplicationException. ClientId is the operator being configured, while
        /// RegistrationOperatorId always comes from the stored registration credentials, so for the
        /// registration operator both hold the same ID.
        /// </summary>
        public AuthenticationConfiguration GetRobotManagerCertificateConfiguration(string operatorId)
        {
            if (string.IsNullOrEmpty(operatorId))
            {
                throw new ArgumentNullException(nameof(operatorId));
            }

            (string registrationOperatorId, var _) = CredentialHelper.GetCredentials("RegistrationOperator");
            if (string.IsNullOrWhiteSpace(registrationOperatorId))
            {
                throw new ApplicationException($"'{OperatorType.Registration}' ID not found.");
            }

            (string certificateName, string certificateStoreName, string certificateStoreLocation) = AppSettings.GetIdpCertificateInfo();
            if (string.IsNullOrWhiteSpace(certificateName))
            {
                throw new ApplicationException("IdP certificate name is not configured.");
            }

            if (string.IsNullOrWhiteSpace(certificateStoreName))
            {
                throw new ApplicationException("IdP certificate store name is not configured.");
            }

            if (string.IsNullOrWhiteSpace(certificateStoreLocation))
            {
                throw new ApplicationException("IdP certificate store location is not configured.");
            }

            return new UnattendedRobotConfiguration
            {
                ProviderType = IdpProvider.RobotManager,
                ProviderTechnology = IdpTechnology.Certificate,
                AllowInvalidCertificates = true,
                ClientId = operatorId,
                RegistrationOperatorId = registrationOperatorId,
                CertificateIdentifier = certificateName,
                CertificateStoreName = certificateStoreName,
                CertificateStoreLocation = certificateStoreLocation,
                ServerUrl = AppSettings.RobotManagerBaseUrl,
                ServerProxy = NetworkClient.CreateProxyUri(AppSettings.RobotManagerProxy)
            };
        }

        /// <summary>
        /// error stays null on success, and a configuration is stored only on the success paths.
        /// </summary>
        private bool ValidateConfiguration(OperatorType operatorType, string operatorId, SecureString password, out string error)
        {
            error = null;
            switch (AppSettings.AuthenticationType)
            {
                case AuthenticationType.Basic:
                    // Basic authentication needs both an ID and a password; the ID is turned into
                    // a SecureString for the stored configuration.
                    if (string.IsNullOrEmpty(operatorId) || CredentialHelper.IsNullOrEmpty(password))
                    {
                        error = $"Failed to get {operatorType} credentials for basic authentication.";
                        return false;
                    }

                    mAuthOptionsService.SetConfiguration(AuthenticationType.Basic,
                        operatorType,
                        new BasicConfiguration
                        {
                            UserName = CredentialHelper.ToSecureString(operatorId),
                            Password = password
                        });

                    break;
                case AuthenticationType.Idp:
                    // Only IdpProvider.RobotManager with IdpTechnology.Certificate is handled; any
                    // other pair returns an error naming both values.
                    if (AppSettings.IdpProvider == IdpProvider.RobotManager && AppSettings.IdpTechnology == IdpTechnology.Certificate)
                    {
                        if (string.IsNullOrEmpty(operatorId))
                        {
                            error = $"Failed to get {operatorType} ID for Robot Manager certificate authentication.";
                            return false;
                        }

                        // Exceptions from this call propagate out of ValidateConfiguration rather
                        // than becoming a false result.
                        AuthenticationConfiguration idpConfiguration = GetRobotManagerCertificateConfiguration(operatorId);
                        mAuthOptionsService.SetConfiguration(AuthenticationType.Idp, operatorType, idpConfiguration);
                    }
                    else
                    {
                        error = $"IDP Provider '{AppSettings.IdpProvider}' with Technology '{AppSettings.IdpTechnology}' is not supported.";
                        return false;
                    }

                    break;
                // Any other authentication type is rejected without storing a configuration.
                default:
                    error = $"Authentication type '{AppSettings.AuthenticationType}' is not supported.";
                    return false;
            }

            return true;
        }
    }
}
