/*
 * Turns comment blocks of a design document into comment syntax and makes sure each comment block
 * is emitted at most once per helper instance. Both methods check and update the same
 * mProcessedBlocks list, so whichever method sees a block first handles it and the other then
 * skips it. Anchored comments are returned to the caller to place. Free-floating comments are
 * inserted directly after the opening brace of the first function in the given body.
 */
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = global::Torrovio.RASL.Syntax.Syntax;

    /// <summary>
    /// Implements <see cref="ICommentBlockSyntaxHelper"/>.
    /// </summary>
    [Service(typeof(ICommentBlockSyntaxHelper), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class CommentBlockSyntaxHelper : ICommentBlockSyntaxHelper
    {
        /// <summary>
        /// Creates the anchored comment block syntax.
        /// </summary>
        /// <param name="commentBlock">The comment block.</param>
        /// <param name="connectionBlockSyntax">The connection block syntax.</param>
        /// <exception cref="System.ArgumentNullException">commentBlock</exception>
        public CommentBlockSyntax CreateAnchoredCommentBlockSyntax(ICommentBlock commentBlock, Syntax connectionBlockSyntax)
        {
            if (commentBlock == null)
            {
                throw new ArgumentNullException(nameof(commentBlock));
            }

            // A block already handled by either method yields null, so callers must cope with a
            // null result.
            if (mProcessedBlocks.Contains(commentBlock))
            {
                return null;
            }
            
            mProcessedBlocks.Add(commentBlock);

            return new CommentBlockSyntax(commentBlock.Text, false);
        }

        /// <summary>
        /// Creates the free floating comment block syntax.
        /// </summary>
        /// <param name="commentBlock">The comment block.</param>
        /// <param name="bodySyntax">The body syntax.</param>
        /// <exception cref="System.ArgumentNullException">
        /// commentBlock
        /// or
        /// bodySyntax
        /// </exception>
        public void CreateFreeFloatingCommentBlockSyntax(ICommentBlock commentBlock, BodySyntax bodySyntax)
        {
            if (commentBlock == null)
            {
                throw new ArgumentNullException(nameof(commentBlock));
            }

            if (bodySyntax == null)
            {
                throw new ArgumentNullException(nameof(bodySyntax));
            }

            if (mProcessedBlocks.Contains(commentBlock))
            {
                return;
            }

            // The true flag marks the comment as free floating; the anchored path passes false.
            var commentBlockSyntax = new CommentBlockSyntax(commentBlock.Text, true);

            // Only the first FunctionSyntax among the body's top-level parts is used as the
            // target.
            FunctionSyntax entryPointSyntax = bodySyntax.SyntaxParts.FirstOrDefault(s => s is FunctionSyntax) as FunctionSyntax;

            entryPointSyntax?.Body.OpenBrace.AddAfter(commentBlockSyntax);

            // The block is recorded even when no function was found, so a later call will not try
            // it again.
            mProcessedBlocks.Add(commentBlock);
        }

        /// <summary>
        /// Shared record of handled comment blocks, checked with the list's default equality.
        /// Entries are only ever added.
        /// </summary>
        private readonly List<ICommentBlock> mProcessedBlocks = new List<ICommentBlock>();
    }
}
