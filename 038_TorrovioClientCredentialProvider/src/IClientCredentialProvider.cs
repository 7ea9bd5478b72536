namespace Torrovio.ClientCredentialProvider
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// This interface describes the methods needed for implementing Credential providers for different
    /// types of clients e.g. UI applications, SOAP services etc.
    /// </summary>
    public interface IClientCredentialProvider : IDisposable
    {
        /// <summary>
        /// Gets the client credential to be used with this client type (e.g. Excel add-in, SOAP service, etc.)
        /// </summary>
        /// <param name="applicationKey">Indicates the application key in case of the UI application</param>
        ///  <param name="customData">Specifies the additional data required for fetching credentials from this implementation</param>
        /// <param name="domain">Gets the domain of the user</param>
        /// <param name="userName">Gets the username of the logged in user</param>
        /// <param name="password">Gets the password of the user</param>
        /// <returns>True if the operation succeeds -- if the user credentials were retrieved successfully</returns>
        bool GetCredentials(string applicationKey, Dictionary<string, string> customData, out string domain, out string userName, out string password);

        /// <summary>
        /// Sets the client credential to be used with this client type (e.g. Excel add-in, SOAP service, etc.)
        /// </summary>
        /// <param name="applicationKey">Indicates the application request</param>
        /// <param name="customData">Specifies any additional data for writing the credentials</param>
        /// <param name="domain">Holds domain of the user</param>
        /// <param name="userName">Holds the username of the logged in user</param>
        /// <param name="password">Holds the password of the user</param>
        /// <returns>True if the operation succeeds -- if the user credentials were updated successfully</returns>
        bool SetCredentials(string applicationKey, Dictionary<string, string> customData, string domain, string userName, string password);
    }
}
