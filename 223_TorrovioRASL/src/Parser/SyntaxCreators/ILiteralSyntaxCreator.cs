namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates LiteralSyntax from a token stream.
/// </summary>
public interface ILiteralSyntaxCreator : ISyntaxCreator
{
}
