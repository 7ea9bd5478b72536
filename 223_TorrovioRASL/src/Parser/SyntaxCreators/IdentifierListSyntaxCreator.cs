/*
 * Builds an IdentifierListSyntax from a comma-separated token block, and only when the parent is
 * an EntryPointSyntax. Each comma-delimited piece is trimmed of trivia and sent back through
 * CreateChildSyntax. Each piece must come back as an IdentifierSyntax, and any other result
 * throws. The identifiers are added in source order.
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
    /// Creates syntax for identifier lists
    /// </summary>
    [Service(typeof(IIdentifierListSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class IdentifierListSyntaxCreator : BaseSyntaxCreator<IdentifierListSyntax>, IIdentifierListSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="IdentifierListSyntaxCreator"/> with the specified 
        /// syntax factory
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        public IdentifierListSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        #endregion

        #region Implementation of BaseSyntaxCreator<IdentifierListSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // None is used by no other creator here.
            get { return SyntaxCreatorPriority.None; }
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

            // Any parent other than an entry point declines, so ordinary comma lists are never
            // claimed here.
            if (parentSyntaxType != typeof(EntryPointSyntax))
            {
                return false;
            }

            var identifierList = new IdentifierListSyntax();
            // For "a, b" the pieces are "a" and " b", and trimming leaves one token in each.
            foreach (var split in tokens.Split(TokenType.Comma))
            {
                var trimmedTokens = split.TrimTrivia();
                // A piece with two tokens, such as "a b" in "a b, c", throws ApplicationException,
                // which carries no source position, unlike the SyntaxException below.
                if (trimmedTokens.Count > 1)
                {
                    throw new ApplicationException("Only 1 token expected");
                }

                // The as-cast yields null for any other syntax kind, which turns into the error
                // below.
                var identifier = base.CreateChildSyntax(trimmedTokens) as IdentifierSyntax;
                if (identifier == null)
                {
                    throw new SyntaxException("Expected identifier.", trimmedTokens.NonTrivia[0].Index);
                }

                // Identifiers are appended in split order, so the list keeps the source order.
                identifierList.AddIdentifier(identifier);
            }

            syntax = identifierList;
            return true;
        }

        #endregion
    }
}
