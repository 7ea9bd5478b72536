/*
 * Wraps a lone ExitPoint keyword into a KeywordStatementSyntax. The block must hold exactly one
 * non-trivia token, and that token must be of type ExitPoint and flagged as a keyword.
 * Parameter-declaration parents are declined. ExitPointSyntaxCreator also accepts a lone ExitPoint
 * keyword and reports High priority, while this creator reports Medium.
 */
using System;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates a syntax for keyword statements (i.e. ExitPoint <-)
    /// </summary>
    [Service(typeof(IKeywordStatementSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class KeywordStatementSyntaxCreator : BaseSyntaxCreator<KeywordStatementSyntax>, IKeywordStatementSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="KeywordStatementSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public KeywordStatementSyntaxCreator(ISyntaxFactory syntaxFactory) : base(syntaxFactory)
        { }

        #endregion

        #region Implementation of BaseSyntaxCreator<KeywordStatementSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // Medium, below ExitPointSyntaxCreator's High.
            get { return SyntaxCreatorPriority.Medium; }
        }

        /// <summary>
        /// Creates syntax from the specified tokens or returns false if it can't
        /// </summary>
        /// <param name="tokens">tokens</param>
        /// <param name="parentSyntaxType">parent syntax type</param>
        /// <param name="syntax">syntax object</param>
        /// <returns>true if success, false otherwise</returns>
        protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            // Assigned up front for the false paths.
            syntax = null;

            // Never produced inside a parameter declaration.
            if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
            {
                return false;
            }

            // Any extra non-trivia token, such as a value after the keyword, declines the block.
            if (tokens.NonTrivia.Count != 1)
            {
                return false;
            }

            var first = tokens.NonTrivia.First();
            // Both conditions are required: the token type must be ExitPoint and the keyword flag
            // must be set.
            if (first.TokenType != TokenType.ExitPoint || !first.IsKeyword)
            {
                return false;
            }

            // The syntax stores the token's Keyword value, not its token type.
            syntax = new KeywordStatementSyntax(first.Keyword);
            return true;
        }

        #endregion
    }
}
