/*
 * Describes one configured server: its type, enabled flag, base URL, proxy and a case-insensitive
 * bag of optional attributes. Setting BaseUrl normalizes the text at once using the current Name,
 * and setting ProxyUriString also recomputes ProxyUri.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Torrovio.RaltaRix.Configuration;
using RaltaRix.Server.Clients;

namespace RaltaRix.Server.Configuration
{
public class ServerConfigurationItem
{
    private const string ROBOT_MANAGER_PATH_REGEX = "/prweb";

    public ServerType Name { get; set; }

    public string BaseUrl
    {
        get { return mBaseUrl; }
        // Formatting uses Name at assignment time, so Name must be set before BaseUrl for the
        // RobotManager rule to apply.
        set { mBaseUrl = FormatBaseUrl(value); }
    }

    public bool Enabled { get; set; }

    public string ProxyUriString
    {
        get { return mProxyUriString; }
        set
        {
            mProxyUriString = value;
            ProxyUri = RESTClient.CreateUri(mProxyUriString);
        }
    }

    public Uri ProxyUri { get; private set; }

    public Dictionary<string, string> OptionalAttributes { get; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Because the attribute dictionary ignores case, this also finds a key stored as
    /// "authenticationType"; it returns null when the key is absent.
    /// </summary>
    public string AuthenticationType => OptionalAttributes is not { Count: > 0 } ? null : OptionalAttributes.TryGetValue("AuthenticationType", out var authType) ? authType : null;

    private string mBaseUrl = string.Empty;

    private string mProxyUriString = string.Empty;

    private string FormatBaseUrl(string baseUrl)
    {
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return string.Empty;
        }

        if (Name == ServerType.RobotManager)
        {
            baseUrl = Regex.Replace(baseUrl, ROBOT_MANAGER_PATH_REGEX, ROBOT_MANAGER_PATH_REGEX, RegexOptions.IgnoreCase);
        }

        // Only surrounding whitespace is trimmed; null or whitespace input already became an empty
        // string above.
        return baseUrl.Trim();
    }
}
}
