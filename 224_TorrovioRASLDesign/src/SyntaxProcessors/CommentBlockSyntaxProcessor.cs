/*
 * Adds a designer comment for a RASL comment block at the origin and registers it with the session
 * against its syntax. Comments that are not free-floating are queued for anchoring by the session.
 * No connection block is returned.
 */
using System.Drawing;
using Torrovio.RASL.Syntax;
using Torrovio.RaltaRix;
using RaltaRix;
using RaltaRix.Automation.Design;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    [Service(typeof(ICommentBlockSyntaxProcessor), ServiceType.Singleton, SupportedContainers.RaltaRixDesigner)]
    public class CommentBlockSyntaxProcessor : BaseSyntaxProcessor<CommentBlockSyntax>, ICommentBlockSyntaxProcessor
    {
        public CommentBlockSyntaxProcessor(IMemberService memberService)
            : base(memberService)
        {
        }

        protected internal override IConnectionBlock InternalProcessSyntax(CommentBlockSyntax syntax)
        {
            // RASL comment blocks are not auto-linked to the preceding action.
            var block = Session.Designer.AddComment(syntax.Content, new PointF(0, 0));
            // Registering the syntax against the block lets the session look up the designer
            // comment from its syntax.
            Session.RegisterCommentBlockSyntax(syntax, block);

            if (!syntax.IsFreeFloating)
                Session.QueueAnchoredCommentBlock(block);

            // Null is returned even though a comment was added, because it is not a connection
            // block.
            return null;
        }
    }
}
