/*
 * Keeps a process-wide map from ServerType to ServerConfigurationItem, filled once from the common
 * configuration service and later updated by callers. Until Initialize loads it, or after a failed
 * load, lookups return null and the attribute getters fall back to empty strings or false. Typed
 * getters and setters read and write named entries in each item's OptionalAttributes through
 * GetServerValue and SetServerValue. Robot names are built from a configured template by expanding
 * environment placeholders, replacing disallowed characters with underscores and upper-casing the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RaltaRix.Diagnostics;
using RaltaRix.Server.Configuration;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Configuration;
using Environment = System.Environment;

namespace RaltaRix.Server.Configuration
{
internal static class ServerConfigurationItemManager
{
    private const string ROBOT_NAME_MACHINE_NAME_VAR = "{MachineName}";

    private const string ROBOT_NAME_DOMAIN_VAR = "{Domain}";

    private const string ROBOT_NAME_WINDOWS_IDENTITY_VAR = "{WindowsIdentity}";

    private const string ATTR_SUPPRESS_NOTIFICATIONS_FOR_RPA = "suppressNotificationsForRPA";

    private const string ATTR_RPA = "RPA";

    private const string ATTR_WORKGROUP = "workgroup";

    private const string ATTR_ROBOT_NAME = "robotName";

    private const string ATTR_AUTH_TYPE = "authenticationType";

    private const string ATTR_PROVIDER_TYPE = "providerType";

    private const string ATTR_TECHNOLOGY = "technology";

    private const string ATTR_CERT_NAME = "certificateName";

    private const string ATTR_CERT_STORE_NAME = "certificateStoreName";

    private const string ATTR_CERT_STORE_LOCATION = "certificateStoreLocation";

    /// <summary>
    /// Bounds of the ASCII letter and digit ranges that FormatRobotName always keeps.
    /// </summary>
    private const int ASCII_CODE_a = 97;

    private const int ASCII_CODE_z = 122;

    private const int ASCII_CODE_A = 65;

    private const int ASCII_CODE_Z = 90;

    private const int ASCII_CODE_0 = 48;

    private const int ASCII_CODE_9 = 57;

    /// <summary>
    /// Set before the manifest loads, so a second Initialize call never reloads, even if the first
    /// load failed or threw.
    /// </summary>
    private static bool mInitialized;

    /// <summary>
    /// Non-alphanumeric characters kept in robot names; '@' is kept only at its first occurrence.
    /// </summary>
    private static readonly char[] ROBOT_NAME_ALLOWED_CHARS = ['\\', '\'', '.', '~', '_', '!', '&', '#', '@'];

    /// <summary>
    /// Keyed by ServerType, so each server type has at most one item.
    /// </summary>
    private static readonly Dictionary<ServerType, ServerConfigurationItem> mServerConfigurations = new();

    public static void Initialize(IServiceProvider serviceProvider)
    {
        if (serviceProvider is null)
        {
            throw new ArgumentNullException("serviceProvider");
        }

        if (mInitialized)
        {
            return;
        }

        mInitialized = true;

        LoadManifest(serviceProvider);
    }

    public static string FormatRobotName(string robotName)
    {
        // Placeholders match case-insensitively, and expansion happens before filtering, so
        // characters from the machine, domain or user names are filtered too.
        robotName = Regex.Replace(robotName, ROBOT_NAME_MACHINE_NAME_VAR, Environment.MachineName, RegexOptions.IgnoreCase);
        robotName = Regex.Replace(robotName, ROBOT_NAME_DOMAIN_VAR, Environment.UserDomainName, RegexOptions.IgnoreCase);
        robotName = Regex.Replace(robotName, ROBOT_NAME_WINDOWS_IDENTITY_VAR, Environment.UserName, RegexOptions.IgnoreCase);

        var tmp = robotName.ToCharArray();
        // Taken after expansion, so it can point into an expanded value; it is -1 when there is no
        // '@'.
        var firstAmpersend = robotName.IndexOf('@');

        for (var i = 0; i < tmp.Length; i++)
        {
            var c = (int)tmp[i];
            // Only characters outside A-Z, a-z and 0-9 reach the replacement rules, so accented
            // and other non-ASCII letters become '_'.
            if (c < ASCII_CODE_A || c > ASCII_CODE_Z)
            {
                if (c < ASCII_CODE_a || c > ASCII_CODE_z)
                {
                    if (c < ASCII_CODE_0 || c > ASCII_CODE_9)
                    {
                        // Every '@' after the first is replaced, e.g. "a@b@c" ends as "A@B_C".
                        if (tmp[i] == '@' && i > firstAmpersend)
                        {
                            tmp[i] = '_';
                        }
                        else if (Array.IndexOf(ROBOT_NAME_ALLOWED_CHARS, tmp[i]) == -1)
                        {
                            // Example: "bot-1 x" becomes "bot_1_x" here and "BOT_1_X" after
                            // upper-casing.
                            tmp[i] = '_';
                        }
                    }
                }
            }
        }

        robotName = new string(tmp);
        // Upper-casing runs last and invariantly, so the result does not depend on the current
        // culture.
        robotName = robotName.ToUpperInvariant();

        return robotName;
    }

    public static string GetFormattedRobotName(ServerType serverType)
    {
        var item = GetServerConfigurationItem(serverType);

        string robotName;
        // A missing item, missing robotName attribute or blank value falls back to the machine
        // name alone.
        if (item == null || !item.OptionalAttributes.ContainsKey(ATTR_ROBOT_NAME) || string.IsNullOrWhiteSpace(item.OptionalAttributes[ATTR_ROBOT_NAME]))
        {
            robotName = ROBOT_NAME_MACHINE_NAME_VAR;
        }
        else
        {
            robotName = item.OptionalAttributes[ATTR_ROBOT_NAME];
            // The machine name is always part of the result: "bot" becomes "bot{MachineName}" and
            // then "BOT" followed by the upper-cased machine name.
            if (!robotName.Contains(ROBOT_NAME_MACHINE_NAME_VAR, StringComparison.InvariantCultureIgnoreCase))
            {
                robotName += ROBOT_NAME_MACHINE_NAME_VAR;
            }
        }

        return FormatRobotName(robotName);
    }

    public static string GetWorkgroup(ServerType serverType)
    {
        var item = GetServerConfigurationItem(serverType);
        return GetServerValue(item, ATTR_WORKGROUP);
    }

    public static bool IsRpaEnabled(ServerType serverType)
    {
        var item = GetServerConfigurationItem(serverType);
        var value = GetServerValue(item, ATTR_RPA);
        // bool.TryParse accepts "true" in any casing; an absent, empty or unparsable value counts
        // as disabled.
        return bool.TryParse(value, out var enabled) && enabled;
    }

    public static bool IsRpaNotificationsSuppressed(ServerType serverType)
    {
        var item = GetServerConfigurationItem(serverType);
        var value = GetServerValue(item, ATTR_SUPPRESS_NOTIFICATIONS_FOR_RPA);
        // As with RPA, anything other than a parsable true leaves notifications unsuppressed.
        return bool.TryParse(value, out var suppressNotifications) && suppressNotifications;
    }

    public static string GetAuthenticationType(ServerType serverType)
    {
        var item = GetServerConfigurationItem(serverType);
        return GetAuthenticationType(item);
    }

    public static string GetAuthenticationType(ServerConfigurationItem item)
    {
        return GetServerValue(item, ATTR_AUTH_TYPE);
    }

    public static void SetAuthenticationType(ServerConfigurationItem item, string authType)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // Adds or overwrites the entry; a null authType is stored, and GetServerValue later reads
        // it back as empty.
        SetServerValue(item, ATTR_AUTH_TYPE, authType);
    }

    public static string GetProviderType(ServerType serverType)
    {
        var item = GetServerConfigurationItem(serverType);
        return GetProviderType(item);
    }

    public static string GetProviderType(ServerConfigurationItem item)
    {
        return GetServerValue(item, ATTR_PROVIDER_TYPE);
    }

    public static void SetProviderType(ServerConfigurationItem item, string providerType)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        SetServerValue(item, ATTR_PROVIDER_TYPE, providerType);
    }

    public static string GetTechnology(ServerType serverType)
    {
        var item = GetServerConfigurationItem(serverType);
        return GetTechnology(item);
    }

    public static string GetTechnology(ServerConfigurationItem item)
    {
        return GetServerValue(item, ATTR_TECHNOLOGY);
    }

    public static void SetTechnology(ServerConfigurationItem item, string technologyType)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        SetServerValue(item, ATTR_TECHNOLOGY, technologyType);
    }

    public static (string certificateName, string storeName, string storeLocation) GetCertificateInfo(ServerType serverType)
    {
        var item = GetServerConfigurationItem(serverType);
        return GetCertificateInfo(item);
    }

    public static (string certificateName, string storeName, string storeLocation) GetCertificateInfo(ServerConfigurationItem item)
    {
        // Each part is read separately, so missing parts come back as empty strings rather than
        // the call failing.
        return
            (
                GetServerValue(item, ATTR_CERT_NAME),
                GetServerValue(item, ATTR_CERT_STORE_NAME),
                GetServerValue(item, ATTR_CERT_STORE_LOCATION)
            );
    }

    public static void SetCertificateInfo(ServerConfigurationItem item, string certificateName, string storeName, string storeLocation)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // All three values are checked before any is written, so a rejected call leaves the item
        // unchanged.
        if (string.IsNullOrWhiteSpace(certificateName))
        {
            throw new ArgumentNullException(ATTR_CERT_NAME);
        }

        if (string.IsNullOrWhiteSpace(storeName))
        {
            throw new ArgumentNullException(nameof(storeName));
        }

        if (string.IsNullOrWhiteSpace(storeLocation))
        {
            throw new ArgumentNullException(nameof(storeLocation));
        }

        SetServerValue(item, ATTR_CERT_NAME, certificateName);
        SetServerValue(item, ATTR_CERT_STORE_NAME, storeName);
        SetServerValue(item, ATTR_CERT_STORE_LOCATION, storeLocation);
    }

    public static ServerConfigurationItem GetServerConfigurationItem(ServerType serverName)
    {
        // Returns null for an unknown type; IsEnabled and IsConfigured treat that as false.
        return mServerConfigurations.ContainsKey(serverName) ? mServerConfigurations[serverName] : null;
    }

    public static void SetServerConfigurationItem(ServerConfigurationItem item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // Replaces any existing item with the same Name without a warning, unlike the duplicate
        // check during loading.
        mServerConfigurations[item.Name] = item;
    }

    public static void UpdateServerConfigurationItem(IEnumerable<ServerConfigurationItem> items)
    {
        if (items is null)
        {
            throw new ArgumentNullException(nameof(items));
        }

        // Null items are skipped; when several items share a Name the last one wins.
        items.Where(item => item != null).ForEach(item =>
        {
            mServerConfigurations[item.Name] = item;
        });
    }

    public static bool IsEnabled(ServerType serverName)
    {
        var item = GetServerConfigurationItem(serverName);
        return item != null && item.Enabled;
    }

    public static bool IsConfigured(ServerType serverName)
    {
        var item = GetServerConfigurationItem(serverName);
        // Configured means a non-empty BaseUrl; FormatBaseUrl stores blank input as empty, so
        // whitespace-only URLs count as unconfigured.
        return item != null && !string.IsNullOrEmpty(item.BaseUrl);
    }

    private static void LoadManifest(IServiceProvider serviceProvider)
    {
        var configService = serviceProvider.GetService<ICommonConfigService>(throwOnError: true);

        // An invalid file is traced and leaves the map as it was.
        if (!configService.ConfigurationFileIsValid)
        {
            Diagnostic.TraceError(TraceCategory.CONFIGURATION, "Cannot load server configurations. File is invalid.");
            return;
        }

        foreach (var serverConfig in configService.GetAllServerModels())
        {
            // Name is assigned before BaseUrl in the initializer so FormatBaseUrl sees the server
            // type when it normalizes the URL.
            var serverEntry = new ServerConfigurationItem()
            {
                Name = serverConfig.ServerType,
                BaseUrl = serverConfig.BaseUrl,
                Enabled = serverConfig.Enabled,
                ProxyUriString = serverConfig.ProxyAddress
            };

            ((Dictionary<string, object>)serverConfig.Options).ForEach(kv =>
            {
                // Null option values become empty strings; OptionalAttributes ignores case, so two
                // options differing only in case make Add throw.
                serverEntry.OptionalAttributes.Add(kv.Key, kv.Value?.ToString() ?? string.Empty);
            });

            // Applied after the options are copied and before the duplicate check, so it sees the
            // complete entry.
            RaltaRixServerHelper.EnforceHttpsScheme(serverEntry);

            if (mServerConfigurations.ContainsKey(serverEntry.Name))
            {
                Diagnostic.TraceWarning(TraceCategory.CONFIGURATION, $"Cannot load server configuration. Duplicate '{serverEntry.Name}' server defined.");
                // A duplicate server type discards every entry loaded so far, including those
                // before the duplicate, and stops loading.
                mServerConfigurations.Clear();

                return;
            }

            mServerConfigurations[serverEntry.Name] = serverEntry;
        }
    }

    private static string GetServerValue(ServerConfigurationItem item, string valueName)
    {
        // An absent item, absent key or null stored value all read as an empty string, never null.
        return item == null
               || !item.OptionalAttributes.ContainsKey(valueName)
               || item.OptionalAttributes[valueName] == null
                 ? string.Empty
                 : item.OptionalAttributes[valueName];
    }

    private static void SetServerValue(ServerConfigurationItem item, string valueName, string value)
    {
        // The indexer adds or overwrites; the public setters check item for null before reaching
        // here.
        item.OptionalAttributes[valueName] = value;
    }
}
}
