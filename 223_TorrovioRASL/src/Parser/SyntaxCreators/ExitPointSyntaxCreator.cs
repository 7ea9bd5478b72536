/*
 * Turns a token block that begins with the ExitPoint keyword into an ExitPointSyntax, with or
 * without a single value token after it. It declines by returning false inside a parameter
 * declaration or when the first token is not that keyword, so other creators can try the block.
 * Once the keyword is matched, more than one token after it is a hard SyntaxException. Trivia
 * between the keyword and the value is kept as the keyword's trailing trivia.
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
    /// Creates syntax for exit point
    /// </summary>
    [Service(typeof(IExitPointSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class ExitPointSyntaxCreator : BaseSyntaxCreator<ExitPointSyntax>, IExitPointSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="ExitPointSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public ExitPointSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        #endregion

        #region Private Methods

        #endregion

        #region Implementation of BaseSyntaxCreator<ExitPointSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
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
            // The out parameter must be assigned on every path, including each false return.
            syntax = null;

            // Inside a parameter declaration this creator never claims the tokens, even if they
            // start with ExitPoint.
            if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
            {
                return false;
            }

            var first = tokens.First();
            // Matches on the Keyword value rather than the token type, so a lone ExitPoint keyword
            // is accepted here as well as by KeywordStatementSyntaxCreator.
            if (first.Keyword != Keyword.ExitPoint)
            {
                return false;
            }

            // The raw count includes trivia, so a bare keyword with nothing at all after it yields
            // a value-less exit point.
            if (tokens.Count == 1)
            {
                syntax = new ExitPointSyntax();
                return true;
            }

            // When only trivia follows the keyword, valueToken is null and the result is again
            // value-less; that trailing trivia is not kept.
            var valueToken = tokens.NextNonTrivia(first, out var exitPointTrivia);
            if (valueToken == null)
            {
                syntax = new ExitPointSyntax();
                return true;
            }

            // Exactly one value token is allowed: "ExitPoint Done" succeeds, while "ExitPoint Done
            // Now" throws at the index of "Now".
            var extraToken = tokens.NextNonTrivia(valueToken, out _);
            if (extraToken != null)
                throw new SyntaxException($"Unexpected token: '{extraToken}'", extraToken.Index);

            var exitPointSyntax = new ExitPointSyntax(valueToken.Value);
            // This has to run after construction because it edits the keyword token that the new
            // ExitPointSyntax owns.
            exitPointSyntax.ExitPointKeyword.ReplaceTrailingTrivia(exitPointTrivia.ToString());
            syntax = exitPointSyntax;

            return true;
        }

        #endregion
    }
}
