namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates MethodInvokeSyntax from a token stream.
/// </summary>
public interface IMethodInvokeSyntaxCreator : ISyntaxCreator
{
}
