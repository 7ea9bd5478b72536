/*
 * Base class for creators that turn a connection block whose connectable is a T into RASL syntax.
 * Initialize supplies the session and helper and must run first. HandlesBlock picks the creator by
 * connectable type. CreateBlockSyntax then gets the syntax from the subclass and registers it in
 * the session. It makes the syntax async when an asynchronous execution link leads to it, attaches
 * anchored comments and, unless the subclass handles its own children, emits the default output.
 */
using RaltaRix.Automation.Design;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Automation;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = Torrovio.RASL.Syntax.Syntax;

    public abstract class BaseBlockSyntaxCreator<T> : IBlockSyntaxCreator, IBlockSyntaxCreatorInitialize where T : ConnectableHost
    {
        protected ISyntaxCreationSession Session { get; private set; }
        protected IBlockSyntaxHelper BlockSyntaxHelper { get; private set; }

        public void Initialize(ISyntaxCreationSession session, IBlockSyntaxHelper blockSyntaxHelper)
        {
            Session = session ?? throw new System.ArgumentNullException(nameof(session));
            BlockSyntaxHelper = blockSyntaxHelper ?? throw new System.ArgumentNullException(nameof(blockSyntaxHelper));
        }

        public virtual bool HandlesBlock(IConnectionBlock block)
        {
            if (block == null) throw new System.ArgumentNullException(nameof(block));
            return block.Connectable is T;
        }

        public void CreateBlockSyntax(IConnectionBlock block, IAutomationLink incomingLink, BodySyntax bodySyntax)
        {
            if (block == null) throw new System.ArgumentNullException(nameof(block));
            if (bodySyntax == null) throw new System.ArgumentNullException(nameof(bodySyntax));

            Syntax blockSyntax = InternalCreateBlockSyntax(block, bodySyntax);
            if (blockSyntax != null)
            {
                Session.AddSyntax(block, blockSyntax);
            }

            // Data links never make a node async, and syntax that is not a SyntaxNode is left
            // unchanged.
            if (incomingLink != null && !incomingLink.IsDataLink && incomingLink.Asynchronous && blockSyntax is SyntaxNode syntaxNode)
            {
                syntaxNode.MakeAsync();
            }

            // Collects comments anchored to this block or to the incoming link; with no incoming
            // link, only the block's part id can match.
            IEnumerable<global::RaltaRix.Automation.Design.ConnectionBlocks.ICommentBlock> anchoredCommentBlocks = from b in Session.Document.GetCommentBlocks() where b.AnchoredPartId == block.PartID || b.AnchoredPartId == incomingLink?.LinkPartId select b;
            foreach (global::RaltaRix.Automation.Design.ConnectionBlocks.ICommentBlock anchoredComment in anchoredCommentBlocks)
            {
                CommentBlockSyntax commentBlockSyntax = BlockSyntaxHelper.CreateAnchoredCommentBlockSyntax(anchoredComment, blockSyntax);
                if (commentBlockSyntax != null)
                {
                    // A property block gets the comment placed before it in the enclosing body, an
                    // entry point gets it inside its own body, and any other node gets it before
                    // its first syntax part.
                    if (this is IPropertyBlockSyntaxCreator)
                    {
                        bodySyntax.AddBefore(blockSyntax, commentBlockSyntax);
                        continue;
                    }

                    if (blockSyntax is EntryPointSyntax entryPointSyntax)
                    {
                        entryPointSyntax.Body.Add(commentBlockSyntax, startNewLine: true);
                    }
                    else if (blockSyntax is SyntaxNode node)
                    {
                        node.AddBefore(node.SyntaxParts[0], commentBlockSyntax);
                    }
                }
            }

            Session.LastBlockProcessed = block;

            // Subclasses that return true from HandlesChildProcessing emit their own continuation;
            // otherwise the helper follows the default execution out port, if there is one.
            if (!HandlesChildProcessing && block.DefaultExecutionOutPort != null)
            {
                BlockSyntaxHelper.CreateBlockOutputSyntax(block, this, bodySyntax);
            }
        }

        protected internal abstract Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax);

        protected internal virtual bool HandlesChildProcessing => false;
    }
}
