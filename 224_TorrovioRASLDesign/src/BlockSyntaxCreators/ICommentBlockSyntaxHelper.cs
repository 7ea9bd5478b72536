/*
 * Builds syntax for comment blocks: anchored ones are returned for a block's syntax and can be
 * null, while free-floating ones go straight into a body.
 */
namespace Torrovio.RASL.Design.BlockSyntaxCreators;

using global::RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Syntax;

/// <summary>
/// The comment block syntax helper interface
/// </summary>
public interface ICommentBlockSyntaxHelper
{
    CommentBlockSyntax? CreateAnchoredCommentBlockSyntax(ICommentBlock commentBlock, Syntax connectionBlockSyntax);

    void CreateFreeFloatingCommentBlockSyntax(ICommentBlock commentBlock, BodySyntax bodySyntax);
}
