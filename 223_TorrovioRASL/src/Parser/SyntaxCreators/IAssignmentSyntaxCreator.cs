namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates AssignmentSyntax from a token stream.
/// </summary>
public interface IAssignmentSyntaxCreator : ISyntaxCreator
{
}
