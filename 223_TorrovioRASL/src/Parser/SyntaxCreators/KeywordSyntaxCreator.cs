/*
 * Turns any block with exactly one non-trivia token that is a keyword into a KeywordSyntax. Try
 * and Catch are declined even when they stand alone. The parent syntax type is not consulted, and
 * every non-match returns false.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates syntax for keywords
    /// </summary>
    [Service(typeof(IKeywordSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class KeywordSyntaxCreator : BaseSyntaxCreator<KeywordSyntax>, IKeywordSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="KeywordSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public KeywordSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        #endregion

        #region Implementation of BaseSyntaxCreator<KeywordSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // High priority.
            get { return SyntaxCreatorPriority.High; }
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
            // Assigned up front for the false paths.
            syntax = null;

            // Surrounding trivia is allowed, but only one real token.
            if (tokens.NonTrivia.Count != 1)
            {
                return false;
            }

            var first = tokens.NonTrivia[0];
            // Non-keyword single tokens are left to other creators.
            if (!first.IsKeyword)
            {
                return false;
            }

            // Try and Catch are declined here even though they are keywords.
            if (first.TokenType == TokenType.Try)
            {
                return false;
            }

            if (first.TokenType == TokenType.Catch)
            {
                return false;
            }

            // Built from the token's Keyword value.
            syntax = new KeywordSyntax(first.Keyword);
            return true;
        }

        #endregion
    }
}
