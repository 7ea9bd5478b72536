/*
 * Processes each meaningful part of a body in order and anchors pending comment blocks to the next
 * part that yields a block. It then restores the session's last block to what it was before the
 * body.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using RaltaRix.Automation.Design;
using RaltaRix.Design;
using RaltaRix.Reflection;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    /// <summary>
    /// Provides the syntax processing logic for  BodySyntax
    /// </summary>
    [Service(typeof(IBodySyntaxProcessor), ServiceType.New, SupportedContainers.Design)]
    public class BodySyntaxProcessor : BaseSyntaxProcessor<BodySyntax>, IBodySyntaxProcessor {
        #region Constructors

        /// <summary>
        /// Creates am BodySyntaxProcessor object
        /// </summary>
        /// <param name="memberService"></param>
        public BodySyntaxProcessor(IMemberService memberService) : base(memberService) { }

        #endregion

        #region Methods

        protected internal override IConnectionBlock InternalProcessSyntax(BodySyntax bodySyntax) {
            List<CommentBlockSyntax> freeFloatingCommentBlockSyntax = new List<CommentBlockSyntax>();
            IConnectionBlock priorBlock = this.Session.LastBlock;

            // Trivia and tokens are dropped, except identifiers, which are kept even when they are
            // tokens.
            IEnumerable<Syntax.Syntax> syntaxParts = bodySyntax.SyntaxParts.Where(s => (!(s is SyntaxTrivia) && !(s is TokenSyntax)) || s is IdentifierSyntax);

            foreach (Syntax.Syntax syntax in syntaxParts) {
                IConnectionBlock newBlock = this.SyntaxProcessorHelper.ProcessChildSyntax(syntax);

                // Comment blocks whose IsFreeFloating is false wait until a later part yields a
                // block, and each one with a designer comment block is then anchored to that
                // block's part. Comments with no later block stay unanchored.
                if (syntax is CommentBlockSyntax cbs && cbs.IsFreeFloating == false) {
                    freeFloatingCommentBlockSyntax.Add(cbs);
                } else if (newBlock != null) {
                    foreach (var ffSyntax in freeFloatingCommentBlockSyntax) {
                        var commentBlock = this.Session.GetCommentBlockFromSyntax(ffSyntax);
                        if (commentBlock != null) {
                            commentBlock.AnchoredPartId = newBlock.PartID;
                        }
                    }
                    freeFloatingCommentBlockSyntax.Clear();
                }
            }

            // Returns the block that was last before the body, not any block the body created.
            this.Session.SetLastBlock(priorBlock);
            return priorBlock;
        }

        #endregion
    }
}
