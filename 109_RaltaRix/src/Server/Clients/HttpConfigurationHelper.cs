/*
 * Builds HttpConfiguration objects for the supported authentication schemes. The two public
 * builders turn SecureString credentials into plain strings and place them in an Authorization
 * header. GetHttpConfiguration picks a scheme from AuthenticationType, hands Basic to the Basic
 * builder and assembles Kerberos and Idp configurations from private header helpers. Every path
 * ends with Accept set to application/json.
 */
using System;
using System.Security;
using RaltaRix.Utils.Extensions;
using RaltaRix.Server.Clients;
using RaltaRix.Server.Configuration;
using Torrovio.Authentication.Configurations;
using AuthenticationType = RaltaRix.Server.Configuration.AuthenticationType;

namespace RaltaRix.Server.Clients
{
public static class HttpConfigurationHelper
{
    public static HttpConfiguration GetBasicHttpConfiguration(SecureString userName, SecureString password, Uri proxyUri)
    {
        if (userName is null)
        {
            throw new ArgumentNullException(nameof(userName));
        }

        if (password is null)
        {
            throw new ArgumentNullException(nameof(password));
        }

        var headers = new CustomHeaders();
        // Credentials leave the SecureString here and remain in the header as Base64 text.
        headers.AddBasicAuthorization(userName.FromSecureString(), password.FromSecureString());

        var configuration = new HttpConfiguration(headers)
        {
            Accept = "application/json",
            ProxyUri = proxyUri
        };

        return configuration;
    }

    public static HttpConfiguration GetBearerHttpConfiguration(SecureString accessToken, Uri proxyUri)
    {
        if (accessToken is null)
        {
            throw new ArgumentNullException(nameof(accessToken));
        }

        var headers = new CustomHeaders();
        headers.AddBearerAuthorization(accessToken.FromSecureString());

        var configuration = new HttpConfiguration(headers)
        {
            Accept = "application/json",
            ProxyUri = proxyUri
        };

        return configuration;
    }

    public static HttpConfiguration GetHttpConfiguration(AuthenticationOptions options, AuthenticationConfiguration authConfig, AuthenticationType authType)
    {
        if (options is null)
        {
            throw new ArgumentNullException(nameof(options));
        }

        if (authConfig is null)
        {
            throw new ArgumentNullException(nameof(authConfig));
        }

        HttpConfiguration httpConfig;

        switch (authType)
        {
            case AuthenticationType.Basic:
                // The null proxy is replaced below by authConfig.ServerProxy, as in every branch;
                // a null options.Username or options.Password throws ArgumentNullException.
                httpConfig = GetBasicHttpConfiguration(options.Username, options.Password, proxyUri: null);
                break;

            case AuthenticationType.Kerberos:
                // Kerberos requests carry no Authorization header but set UseDefaultCredentials; a
                // null Username skips the operator id header through the null-conditional call.
                httpConfig = new HttpConfiguration(GetKerberosHeaders(options.Username?.FromSecureString()))
                {
                    UseDefaultCredentials = true
                };
                break;

            case AuthenticationType.Idp:
                httpConfig = new HttpConfiguration(GetIdpHeaders(options));
                break;

            default:
                throw new NotSupportedException($"Authentication type '{authType}' is not supported.");
        }

        // Applied after the switch so the configured proxy overrides whatever the branch set,
        // including the null passed for Basic.
        httpConfig.ProxyUri = authConfig.ServerProxy;
        httpConfig.Accept = "application/json";

        return httpConfig;
    }

    private static CustomHeaders GetKerberosHeaders(string operatorId)
    {
        var customHeaders = new CustomHeaders();

        // Blank or whitespace operator ids are omitted rather than sent as an empty encoded value.
        if (!string.IsNullOrWhiteSpace(operatorId))
        {
            customHeaders.AddOperatorId(operatorId);
        }

        return customHeaders;
    }

    private static CustomHeaders GetIdpHeaders(AuthenticationOptions options)
    {
        var customHeaders = new CustomHeaders();
        // Idp requires options.Token to be set; a null Token throws NullReferenceException here.
        customHeaders.AddBearerAuthorization(options.Token.AccessToken.FromSecureString());

        return customHeaders;
    }
}
}
