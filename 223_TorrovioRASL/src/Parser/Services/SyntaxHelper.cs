/*
 * Reads the target of a goto statement by skipping the first token and joining the following
 * non-trivia identifiers with single spaces.
 */
namespace Torrovio.RASL.Parser.Services;

using System.Text;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

/// <summary>
/// This class provides the implementation of the ISyntaxHelper interface.
/// </summary>
[Service(typeof(ISyntaxHelper), ServiceType.Singleton)]
public class SyntaxHelper : ISyntaxHelper
{
    public bool GetIdentifierForGotoTokens(TokenBlock tokens, out string identifier)
    {
        if (tokens == null)
        {
            throw new ArgumentNullException(nameof(tokens));
        }

        identifier = string.Empty;

        // Make sure we at least have a goto token and an identifier which requires a minimum of two tokens.
        if (tokens.NonTrivia.Count < 2)
        {
            // Trivia is not counted toward the minimum.
            return false;
        }

        StringBuilder stringBuilder = new StringBuilder();

        // Index 0 is taken to be the goto token and is not checked. Example: goto, Step, One
        // yields 'Step One'.
        for (int i = 1; i < tokens.Count; ++i)
        {
            if (!tokens[i].IsTrivia)
            {
                if (tokens[i].TokenType != TokenType.Identifier)
                {
                    // Any non-identifier after the first token fails the whole read and leaves
                    // identifier empty.
                    return false;
                }
                else
                {
                    if (stringBuilder.Length > 0)
                    {
                        // If the identifier part isn't the first add a space
                        stringBuilder.Append(TriviaFactory.Space);
                    }

                    stringBuilder.Append(tokens[i].Value);
                }
            }
        }

        identifier = stringBuilder.ToString();
        return true;
    }
}
