namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates LambdaExpressionSyntax from a token stream.
/// </summary>
public interface ILambdaExpressionSyntaxCreator : ISyntaxCreator
{
}
