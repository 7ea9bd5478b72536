namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates TypeProxySyntax from a token stream.
/// </summary>
public interface ITypeProxySyntaxCreator : ISyntaxCreator
{
}
