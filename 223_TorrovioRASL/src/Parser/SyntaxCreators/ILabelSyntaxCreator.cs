namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates LabelSyntax from a token stream.
/// </summary>
public interface ILabelSyntaxCreator : ISyntaxCreator
{
}
