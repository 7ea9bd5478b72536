namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ParameterIdentifierSyntax from a token stream.
/// </summary>
public interface IParameterIdentifierSyntaxCreator : ISyntaxCreator
{
}
