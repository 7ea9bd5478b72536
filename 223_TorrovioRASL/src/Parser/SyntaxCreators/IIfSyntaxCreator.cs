namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates IfSyntax from a token stream.
/// </summary>
public interface IIfSyntaxCreator : ISyntaxCreator
{
}
