namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Interface for URL detection and parsing operations
/// </summary>
public interface IUrlHelper
{
    /// <summary>
    /// Determines if the given input string is a URL and extracts domain information
    /// </summary>
    /// <param name="input">The string to check for URL format</param>
    /// <param name="domainName">Output parameter containing www-stripped domain name</param>
    /// <param name="fullDomain">Output parameter containing full domain as entered by user</param>
    /// <returns>True if input is a valid URL, false otherwise</returns>
    bool IsUrl(string input, out string? domainName, out string? fullDomain);
}
