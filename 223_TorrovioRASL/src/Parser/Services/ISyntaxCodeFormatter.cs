namespace Torrovio.RASL.Parser.Services;

using Torrovio.RASL.Syntax;

/// <summary>
/// This interface defines a service that formats RASL source.
/// </summary>
public interface ISyntaxCodeFormatter
{
    /// <summary>
    /// This function formats the specified automation syntax.
    /// </summary>
    /// <param name="syntax">The automation syntax.</param>
    /// <returns>The formatted source code.</returns>
    string FormatSyntax(AutomationSyntax syntax);   
}
