/*
 * Declares the helper that reads a goto target identifier from a token block.
 */
namespace Torrovio.RASL.Parser.Services;

/// <summary>
/// This interface defines a service that provides some helper methods for parsing and dealing with syntax.
/// </summary>
public interface ISyntaxHelper
{
    bool GetIdentifierForGotoTokens(TokenBlock tokens, out string identifier);
}
