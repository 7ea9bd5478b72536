/*
 * Builds an IdentifierSyntax either from a block with exactly one non-trivia token or from a block
 * that starts with a cast prefix. For a cast prefix, the type from the base class's
 * TryExtractCastPrefix is stored next to the value. The parent syntax type is not consulted. Any
 * other shape returns false with a null syntax.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates syntax for identifiers
    /// </summary>
    [Service(typeof(IIdentifierSyntaxCreator), ServiceType.Default, SupportedContainers.All)]
    public class IdentifierSyntaxCreator : BaseSyntaxCreator<IdentifierSyntax>, IIdentifierSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="IdentifierSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public IdentifierSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        #endregion

        #region Implementation of BaseSyntaxCreator<IdentifierSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // Low, so it is the fallback level among these creators.
            get { return SyntaxCreatorPriority.Low; }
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
            // If there's just one token, then cool
            if (tokens.NonTrivia.Count == 1)
            {
                // Any single non-trivia token qualifies, whatever its token type, and its raw
                // Value becomes the identifier; surrounding trivia is ignored.
                syntax = new IdentifierSyntax(tokens.NonTrivia[0].Value);
                return true;
            }

            // If there's a type defined by casting i.e. (Foo.Bar) Baz then we need to extract
            // the "cast" tokens since we're able to store the type in the syntax
            string type;
            // Receives the tokens that follow the cast prefix.
            TokenBlock trailingTokens;
            if (TryExtractCastPrefix(tokens, out type, out trailingTokens))
            {
                // The value is built only from the non-trivia tokens after the cast, so the
                // spacing between them is not kept.
                var value = trailingTokens.NonTrivia.ToString();
                syntax = new IdentifierSyntax(value, type);
                return true;
            }

            // Neither a single token nor a cast-prefixed expression.
            syntax = null;
            return false;
        }

        #endregion
    }
}
