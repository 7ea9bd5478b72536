namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Provides access to command-line arguments.
/// </summary>
public interface IArgumentsService
{
    /// <summary>
    /// Gets all command-line arguments.
    /// </summary>
    ICollection<string> Arguments { get; }
}
