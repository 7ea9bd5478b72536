namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ParameterListSyntax from a token stream.
/// </summary>
public interface IParameterListSyntaxCreator : ISyntaxCreator
{
}
