/*
 * Extends a credential into a provider that owns child credentials and rewrites {Key} tokens
 * inside their names and attribute values. ReplacePlaceholders builds its substitution table from
 * the provider's own attributes plus robot name, machine name, an optional robot index and the
 * current Windows user, then applies every entry to every child. ReplacePlaceholder applies a
 * single key and value the same way. Both skip the includeWorkgroup and baseUrl keys, so those two
 * are never substituted.
 */
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace RaltaRix.Security.Configuration
{
    /// <seealso cref="RaltaRix.Security.Configuration.Credential" />
    public class Provider : Credential
    {
        #region Properties

        public List<Credential> Credentials { get; } = new List<Credential>();

        #endregion

        #region Methods

        /// <summary>
        /// Hides Credential.Clone rather than overriding it, so a Provider held through a
        /// Credential reference is cloned by the base method and comes back as a plain Credential
        /// without its Credentials.
        /// </summary>
        public Provider Clone()
        {
            var ret = new Provider()
            {
                Name = Name
            };

            foreach (var attribute in Attributes)
            {
                ret.Attributes[attribute.Key] = attribute.Value;
            }

            // Each child goes through Credential.Clone, so the copy shares no attribute
            // dictionaries with the source.
            Credentials.ForEach(cred => ret.Credentials.Add(cred.Clone()));

            return ret;
        }

        /// <summary>
        /// Replaces known placeholders in all credential Name + Attributes...
        /// </summary>
        public void ReplacePlaceholders()
        {
            // The copy keeps the runtime keys added below out of the provider's own Attributes. If
            // an attribute is already keyed RobotName, MachineName, RobotIndex or CurrentUser, the
            // matching Add throws an ArgumentException.
            var placeholderDictionary = new Dictionary<string, string>(Attributes);
            placeholderDictionary.Add("RobotName", CredentialManagerConfigHelper.GetCommonSingleton(null).RobotManagerServerConfig.RPARobotName);
            placeholderDictionary.Add("MachineName", Environment.MachineName);
            // RobotIndex is added only when it is set, so otherwise a {RobotIndex} token stays in
            // the text unchanged.
            if (!string.IsNullOrEmpty(CredentialManagerConfigHelper.GetCommonSingleton(null).RobotIndex))
            {
                placeholderDictionary.Add("RobotIndex", CredentialManagerConfigHelper.GetCommonSingleton(null).RobotIndex);
            }

            placeholderDictionary.Add("CurrentUser", System.Security.Principal.WindowsIdentity.GetCurrent().Name);
            foreach (var item in placeholderDictionary)
            {
                if (!item.Key.Equals("includeWorkgroup", StringComparison.InvariantCultureIgnoreCase) &&
                    !item.Key.Equals("baseUrl", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Builds the token from the key, e.g. key MachineName gives {MachineName}. For
                    // a key like this, the regex engine matches the braces as literal text.
                    string oldValue = $"{{{item.Key}}}";

                    for (int i = 0; i < Credentials.Count; i++)
                    {
                        var credential = Credentials[i];
                        credential.Name = Regex.Replace(
                                credential.Name,
                                oldValue,
                                item.Value,
                                RegexOptions.IgnoreCase);

                        // The keys are copied first so the loop does not enumerate the dictionary
                        // it writes to.
                        foreach (var key in credential.Attributes.Keys.ToList())
                        {
                            // A value is rewritten only when it contains the token with its exact
                            // case, although the replacement itself ignores case. The name is
                            // always passed through Replace.
                            if (credential[key].Contains(oldValue))
                            {
                                credential[key] =
                                    Regex.Replace(
                                        credential[key],
                                        oldValue,
                                        item.Value,
                                        RegexOptions.IgnoreCase);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replace a single known placeholders in all credential Name + Attributes...
        /// </summary>
        /// <param name="placeHolder"></param>
        /// <param name="value"></param>
        public void ReplacePlaceholder(string placeHolder, string value)
        {
            // A null or empty placeholder leaves every credential unchanged.
            if (string.IsNullOrEmpty(placeHolder))
                return;

            // Uses the same exclusion as ReplacePlaceholders, so these two keys are never
            // substituted here either.
            if (placeHolder.Equals("includeWorkgroup", StringComparison.InvariantCultureIgnoreCase) ||
                placeHolder.Equals("baseUrl", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // Example: placeHolder RobotName gives {RobotName}, which in names also matches
            // {robotname} because of IgnoreCase.
            string propertyName = $"{{{placeHolder}}}";

            for (int i = 0; i < Credentials.Count; i++)
            {
                var credential = Credentials[i];
                credential.Name = Regex.Replace(
                        credential.Name,
                        propertyName,
                        value,
                        RegexOptions.IgnoreCase);


                foreach (var key in credential.Attributes.Keys.ToList())
                {
                    if (credential[key].Contains(propertyName))
                    {
                        credential[key] =
                            Regex.Replace(
                                credential[key],
                                propertyName,
                                value,
                                RegexOptions.IgnoreCase);
                    }
                }
            }
        }
        #endregion
    }
}
