namespace Torrovio.RASL.Parser.Services;

using Torrovio.RASL.Syntax;

/// <summary>
/// This interface defines a service that parses a RASL script.
/// </summary>
public interface IParser
{
    /// <summary>
    /// This function parses the specified text and creates a syntax tree.
    /// </summary>
    /// <param name="text">The script text.</param>
    /// <param name="throwOnError">Flag indicating if the function should throw an exception if prasing fails.</param>
    /// <returns>The script as a syntax tree.</returns>
    AutomationSyntax Parse(string text, bool throwOnError = true);
}
