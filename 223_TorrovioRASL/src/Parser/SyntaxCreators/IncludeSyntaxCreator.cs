/*
 * Parses an include statement directly under an AutomationSyntax: exactly two non-trivia tokens,
 * the first of type Include. The second token's keyword flags are cleared and it is re-typed as an
 * Identifier before it goes through CreateChildSyntax. A name that was lexed as a keyword can
 * therefore still be included. The result must be an IdentifierSyntax, or a SyntaxException is
 * thrown. Trivia between the two tokens becomes the included identifier's leading trivia.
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
    /// Creates syntax for include statements
    /// </summary>
    [Service(typeof(IIncludeStatementSyntaxCreator), ServiceType.Default, SupportedContainers.All)]
    public class IncludeSyntaxCreator : BaseSyntaxCreator<IncludeSyntax>, IIncludeStatementSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="IncludeSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public IncludeSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        #endregion

        #region Private Methods

        #endregion

        #region Implementation of BaseSyntaxCreator<IncludeSyntax>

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
        protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            // Includes are accepted only at the automation level; any other parent declines.
            if (parentSyntaxType != typeof(AutomationSyntax))
            {
                return false;
            }

            // Exactly the keyword and one name; trivia is not counted.
            if (tokens.NonTrivia.Count != 2)
            {
                return false;
            }

            // Uses NonTrivia, so leading trivia before "include" is allowed here.
            var first = tokens.NonTrivia.First();
            if (first.TokenType != TokenType.Include)
            {
                return false;
            }

            var toInclude = tokens.NextNonTrivia(first, out var includeTrivia);
            // The token is relabelled as a plain identifier before parsing, so the child creators
            // treat it as a name and not as a keyword.
            toInclude.IsKeyword = false;
            toInclude.Keyword = Keyword.None;
            toInclude.TokenType = TokenType.Identifier;

            
            // The single re-typed token is sent to the factory on its own.
            var identifier = base.CreateChildSyntax(toInclude) as IdentifierSyntax;
            if (identifier == null)
            {
                // Raised when the factory does not produce an identifier; the error position is
                // the include target's index.
                throw new SyntaxException("Expected identifier for include statement.", toInclude.Index);
            }

            var include = new IncludeSyntax(identifier);
            // The trivia between "include" and the name is kept on the identifier.
            include.IncludeIdentifier.ReplaceLeadingTrivia(includeTrivia.ToString());
            syntax = include;
            return true;
        }

        #endregion
    }
}
