namespace Torrovio.Authentication.RefreshStrategy
{
    /// <summary>
    /// Gets a new access token when a request was refused for an expired one.
    /// </summary>
    public interface ITokenRefreshStrategy
    {
        /// <summary>
        /// How often a refused request is retried with a new token.
        /// </summary>
        int MaxRetryAttempts { get; }

        /// <summary>
        /// Whether this strategy applies to the current sign-in.
        /// </summary>
        bool CanRefreshToken();

        /// <summary>
        /// The new access token; null when none could be had.
        /// </summary>
        string RefreshToken();
    }
}
