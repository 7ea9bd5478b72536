namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ParameterListDeclarationSyntax from a token stream.
/// </summary>
public interface IParameterListDeclarationSyntaxCreator : ISyntaxCreator
{
}
