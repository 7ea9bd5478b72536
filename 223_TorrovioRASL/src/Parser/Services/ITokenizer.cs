namespace Torrovio.RASL.Parser.Services;

/// <summary>
/// This interface defines a service that tokenizes a RASL script.
/// </summary>
public interface ITokenizer
{
    /// <summary>
    /// This function tokenizes the specified script.
    /// </summary>
    /// <param name="text">The script text.</param>
    /// <returns>A list of tokens.</returns>
    TokenBlock Tokenize(string text);
}
