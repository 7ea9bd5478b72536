namespace Torrovio.RASL.Parser.Services;

using Torrovio.RASL.Syntax;

/// <summary>
/// This interface defines a service that generates source code from syntax.
/// </summary>
public interface ISourceGenerator
{
    /// <summary>
    /// This function generates the source code from the specified automation syntax.
    /// </summary>
    /// <param name="syntax">The automation syntax.</param>
    /// <returns>The generated source.</returns>
    string GetSource(AutomationSyntax syntax);
}
