namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Service for tokenizing text using BPE (Byte Pair Encoding) tokenization
/// </summary>
public interface ITokenizer
{
    /// <summary>
    /// Counts the number of tokens in the given text
    /// </summary>
    /// <param name="text">The text to tokenize</param>
    /// <returns>The number of tokens</returns>
    int CountTokens(string text);
}
