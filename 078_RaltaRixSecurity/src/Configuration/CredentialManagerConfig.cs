/*
 * Holds the configured credential providers; the list starts empty and has no setter, so callers
 * fill it in place rather than replacing it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RaltaRix.Security.Configuration
{
    public class CredentialManagerConfig
    {
        /// <summary>
        /// Collection of Credential Database providers
        /// </summary>
        /// <value>
        /// The providers.
        /// </value>
        public List<Provider> Providers { get; } = new List<Provider>();
    }
}
