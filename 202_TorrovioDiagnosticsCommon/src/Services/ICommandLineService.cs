using CommandLine;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Command-line handling shared by the diagnostics services.
/// </summary>
public interface ICommandLineService
{
    /// <summary>
    /// Shows the application, reports the errors of a command line that did not parse (help and version requests
    /// are not errors), then waits for a key.
    /// </summary>
    void ProcessCommandLineError(IEnumerable<Error> errors);

    /// <summary>
    /// The parser for a utility's command line.
    /// </summary>
    Parser UtilityCommandParserSettings();

    /// <summary>
    /// Waits for a key before the application exits.
    /// </summary>
    void WaitForExit();
}
