namespace Torrovio.RASL.Parser.SyntaxCreators;

/// <summary>
/// Defines a contract for the syntax creator that creates CommentBlockSyntax from a token stream.
/// </summary>
public interface ICommentBlockSyntaxCreator : ISyntaxCreator
{
}
