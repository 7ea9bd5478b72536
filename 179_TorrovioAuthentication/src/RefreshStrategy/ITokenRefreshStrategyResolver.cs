namespace Torrovio.Authentication.RefreshStrategy
{
    /// <summary>
    /// Finds the refresh strategy that applies to the current sign-in.
    /// </summary>
    public interface ITokenRefreshStrategyResolver
    {
        /// <summary>
        /// The first registered strategy that can refresh the token; null when none can.
        /// </summary>
        ITokenRefreshStrategy Resolve();
    }
}
