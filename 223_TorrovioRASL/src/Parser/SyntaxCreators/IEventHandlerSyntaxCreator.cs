namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates EventHandlerSyntax from a token stream.
/// </summary>
public interface IEventHandlerSyntaxCreator : ISyntaxCreator
{
}
