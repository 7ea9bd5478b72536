namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates SwitchSyntax from a token stream.
/// </summary>
public interface ISwitchSyntaxCreator : ISyntaxCreator
{
}
