/*
 * Parses a bracketed initializer such as "[a = 1, b = 2]" into an InitializerSyntax. The content
 * between the brackets is split on commas, and each piece is trimmed and parsed through
 * CreateChildSyntax. Each piece must yield an AssignmentSyntax, and any other result throws. The
 * trivia trimmed from each piece is put back onto its assignment, so the spacing around each entry
 * is kept.
 */
using System;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates syntax for initializers
    /// </summary>
    [Service(typeof(IInitializerSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class InitializerSyntaxCreator : BaseSyntaxCreator<InitializerSyntax>, IInitializerSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="InitializerSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public InitializerSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        #endregion

        #region Private Methods

        #endregion

        #region Implementation of BaseSyntaxCreator<InitializerSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // Medium priority.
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
            // Assigned up front so the false return leaves a null syntax.
            syntax = null;

            var first = tokens.First();
            // Only a raw leading "[" claims the block; anything else is left to other creators.
            if (first.TokenType != TokenType.OpenBracket)
            {
                return false;
            }

            var last = tokens.NonTrivia.Last();
            if (last.TokenType != TokenType.CloseBracket)
            {
                // Once the block starts with "[", a missing closing "]" as the last non-trivia
                // token is an error, not a decline.
                throw new SyntaxException("Expected ]", last.RightIndex);
            }

            // Between excludes the two brackets, so only the entries are split.
            var bracketedTokens = tokens.Between(first, last);
            var initializer = new InitializerSyntax();

            // "[a = 1, b = 2]" gives the pieces "a = 1" and " b = 2"; the second one's leading
            // space is kept as trivia.
            foreach (var split in bracketedTokens.Split(TokenType.Comma))
            {
                var trimmedTokens = split.TrimTrivia(out var leadingTokens, out var trailingTokens);
                var assignment = base.CreateChildSyntax(trimmedTokens) as AssignmentSyntax;
                if (assignment == null)
                {
                    // The position reported is the start of the whole piece, including its leading
                    // trivia.
                    throw new SyntaxException("Expected assignment syntax.", split.FirstIndex);
                }

                // AssignmentSyntax is a reference type (the as-cast requires one), so setting
                // trivia after the add still changes the stored entry.
                initializer.AddAssignment(assignment);
                // Trivia is replaced only when some was trimmed, so an entry without surrounding
                // trivia keeps the trivia it already has.
                if (leadingTokens.Any())
                {
                    assignment.ReplaceLeadingTrivia(leadingTokens.ToString());
                }

                if (trailingTokens.Any())
                {
                    assignment.ReplaceTrailingTrivia(trailingTokens.ToString());
                }
            }

            syntax = initializer;
            return true;
        }

        #endregion
    }
}
