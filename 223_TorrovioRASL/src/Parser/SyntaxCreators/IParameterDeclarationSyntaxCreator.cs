namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ParameterDeclarationSyntax from a token stream.
/// </summary>
public interface IParameterDeclarationSyntaxCreator : ISyntaxCreator
{
}
