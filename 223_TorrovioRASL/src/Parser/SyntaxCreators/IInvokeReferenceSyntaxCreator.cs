namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates InvokeReferenceSyntax from a token stream.
/// </summary>
public interface IInvokeReferenceSyntaxCreator : ISyntaxCreator
{
}
