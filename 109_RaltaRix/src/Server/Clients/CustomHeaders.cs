/*
 * Collects HTTP header name/value pairs for a client request in a case-insensitive dictionary and
 * exposes them for enumeration. Helper methods build specific values before storing them:
 * Base64-encoded text, Basic and Bearer Authorization values, an assembly version and an encoded
 * operator id. The Add methods use Dictionary.Add, so adding a name that already exists in any
 * casing throws ArgumentException, while the indexer setter overwrites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Server.Clients
{
public class CustomHeaders : IEnumerable<KeyValuePair<string, string>>
{
    private const string VERSION_HEADER = "robotic_studio_version";

    private const string AUTH_HEADER = "Authorization";

    private const string BASIC_AUTH_PREFIX = "Basic ";

    private const string BEARER_AUTH_PREFIX = "Bearer ";

    public const string TORROVIO_ROBOT_KERBEROS_OPID_FIELD = "OperatorID";

    private readonly Dictionary<string, string> mHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public string this[string headerName]
    {
        get
        {
            if (string.IsNullOrEmpty(headerName))
            {
                throw new ArgumentNullException(nameof(headerName));
            }

            // A missing header reads as an empty string rather than throwing; only a null or empty
            // name throws.
            return mHeaders.ContainsKey(headerName) ? mHeaders[headerName] : string.Empty;
        }
        set
        {
            if (string.IsNullOrEmpty(headerName)) throw new ArgumentNullException(nameof(headerName));

            mHeaders[headerName] = value;
        }
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
    {
        // Iterates the live dictionary, so adding or removing headers while enumerating throws
        // InvalidOperationException.
        foreach (var header in mHeaders)
        {
            yield return header;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void AddRange(CustomHeaders headers)
    {
        // Throws on the first name already present here, leaving the headers copied before it in
        // place.
        headers.ForEach(header =>
        {
            mHeaders.Add(header.Key, header.Value);
        });
    }

    public void AddEncoded(string key, string value)
    {
        // The value is turned into UTF-8 bytes and then Base64, e.g. "a:b" is stored as "YTpi".
        mHeaders.Add(key, Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
    }

    public void AddPlain(string key, string value)
    {
        mHeaders.Add(key, value);
    }

    public void AddBasicAuthorization(string userName, string password)
    {
        // Example: user "a" and password "b" join to "a:b", encode to "YTpi" and are stored as
        // "Basic YTpi".
        var combinedCredentials = userName + ":" + password;
        combinedCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(combinedCredentials));
        // Only one Authorization entry can be added this way, so calling this after
        // AddBearerAuthorization throws.
        mHeaders.Add(AUTH_HEADER, BASIC_AUTH_PREFIX + combinedCredentials);
    }

    public void AddBearerAuthorization(string token)
    {
        mHeaders.Add(AUTH_HEADER, BEARER_AUTH_PREFIX + token);
    }

    public void AddRoboticStudioVersion()
    {
        // Reads the file version of the assembly that defines the runtime type of this instance.
        var version = RuntimeHelper.GetAssemblyFileVersion(GetType().Assembly);
        mHeaders.Add(VERSION_HEADER, version.ToString());
    }

    public void AddOperatorId(string operatorId)
    {
        // The operator id is stored UTF-8 Base64-encoded, not as plain text.
        AddEncoded(TORROVIO_ROBOT_KERBEROS_OPID_FIELD, operatorId);
    }

    public void RemoveOperatorId()
    {
        // Does nothing when no operator id was added.
        mHeaders.Remove(TORROVIO_ROBOT_KERBEROS_OPID_FIELD);
    }

    public bool ContainsHeader(string headerName)
    {
        // Unlike the indexer, a whitespace-only name also throws here.
        if (string.IsNullOrWhiteSpace(headerName))
        {
            throw new ArgumentNullException(nameof(headerName));
        }

        return mHeaders.ContainsKey(headerName);
    }
}
}
