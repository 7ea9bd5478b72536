namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates ToDoSyntax from a token stream.
/// </summary>
public interface IToDoSyntaxCreator : ISyntaxCreator
{
}
