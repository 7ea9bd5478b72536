/*
 * Parses a globals block: a Globals token first, then an open brace after optional trivia, with a
 * closing brace as the last non-trivia token. The braces and everything between them go back
 * through CreateChildSyntax, and the result is cast to BodySyntax and wrapped in a GlobalsSyntax.
 * The creator declines only for a parameter-declaration parent or a non-Globals first token. After
 * that, a missing brace throws instead of letting another creator try the block.
 */
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates a globals syntax objects
    /// </summary>
    [Service(typeof(IGlobalsSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class GlobalsSyntaxCreator : BaseSyntaxCreator<GlobalsSyntax>, IGlobalsSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="GlobalsSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public GlobalsSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        #endregion

        #region Implementation of BaseSyntaxCreator<GlobalsSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            get { return SyntaxCreatorPriority.Medium; }
        }

        /// <summary>
        /// Creates syntax from the specified tokens or returns false if it can't
        /// </summary>
        /// <param name="tokens">tokens</param>
        /// <param name="parentSyntaxType">parent syntax type</param>
        /// <param name="syntax">syntax object</param>
        /// <returns>true if success, false otherwise</returns>
        protected internal override bool TryCreateInternal(TokenBlock tokens, System.Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            // Globals are never parsed inside a parameter declaration.
            if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
            {
                return false;
            }

            var first = tokens.First();
            if (first.TokenType != TokenType.Globals)
            {
                return false;
            }

            var next = tokens.NextNonTrivia(first, out var globalsTrivia);
            if (next == null || next.TokenType != TokenType.OpenBrace)
            {
                // The error position is the right edge of the globals keyword, where the brace was
                // expected.
                throw new SyntaxException("Expected {", first.RightIndex);
            }

            // Only the final non-trivia token is checked here; the braces nested in between are
            // left to the body parsing.
            var last = tokens.NonTrivia.Last();
            if (last.TokenType != TokenType.CloseBrace)
            {
                throw new SyntaxException("Expected }", last.RightIndex);
            }

            // Both braces are part of the child block, so the factory receives a complete braced
            // body.
            var bodyTokens = tokens.BetweenAndIncluding(next, last);
            // A direct cast: if the factory returns anything other than a BodySyntax, it throws
            // InvalidCastException rather than a SyntaxException.
            var bodySyntax = (BodySyntax) base.CreateChildSyntax(bodyTokens);

            var globalsSyntax = new GlobalsSyntax(bodySyntax);
            // Trivia between the keyword and the open brace becomes the body's leading trivia.
            globalsSyntax.Body.ReplaceLeadingTrivia(globalsTrivia.ToString());
            syntax = globalsSyntax;
            return true;
        }

        #endregion
    }
}
