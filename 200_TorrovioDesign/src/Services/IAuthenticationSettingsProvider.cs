namespace Torrovio.Design.Services
{
    /// <summary>
    /// Defines the contract for retrieving authentication settings used during login.
    /// Abstracts access to configuration details such as the username 
    /// from different sources (ex. registry).
    /// </summary>
    public interface IAuthenticationSettingsProvider
    {
        /// <summary>
        /// Gets or sets the username used for authentication.
        /// Typically loaded from stored configuration (ex.registry)
        /// and supplied to the login dialog.
        /// </summary>
        string UserName { get; set; }
    }
}
