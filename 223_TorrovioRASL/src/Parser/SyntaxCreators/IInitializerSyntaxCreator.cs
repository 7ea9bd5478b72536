namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates InitializerSyntax from a token stream.
/// </summary>
public interface IInitializerSyntaxCreator : ISyntaxCreator
{
}
