using System;
using System.Collections.Generic;

namespace Torrovio.Authentication.Configurations
{
    /// <summary>
    /// Base of the configurations a token or credentials are obtained with.
    /// </summary>
    public abstract class AuthenticationConfiguration
    {
        /// <summary>
        /// Base URL of the server the token is requested from.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// Proxy for the server; null for none given.
        /// </summary>
        public Uri ServerProxy { get; set; }

        /// <summary>
        /// Request timeout; null for the default.
        /// </summary>
        public int? TimeoutInSeconds { get; set; }

        /// <summary>
        /// Extra headers sent with each token request.
        /// </summary>
        public Dictionary<string, string> Headers { get; set; } = new();
    }
}
