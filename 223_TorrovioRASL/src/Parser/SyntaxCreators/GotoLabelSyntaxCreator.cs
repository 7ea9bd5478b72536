/*
 * Recognises a goto label: a block whose raw first token is an At token, followed by at least one
 * more non-trivia token. It builds a GotoLabelSyntax around an IdentifierSyntax. The label name is
 * read by the injected syntax helper's GetIdentifierForGotoTokens, which GotoSyntaxCreator calls
 * in the same way. Both creators therefore accept the same label forms after their leading token.
 * Every mismatch returns false and nothing throws, so the block stays open to other creators.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Parses a goto label syntax
    /// </summary>
    [Service(typeof(IGotoLabelSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class GotoLabelSyntaxCreator : BaseSyntaxCreator<GotoLabelSyntax>, IGotoLabelSyntaxCreator
    {
        #region Constants & Statics

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="GotoLabelSyntaxCreator"/> with the specified 
        /// syntax factory and syntax helper
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        /// <param name="syntaxHelper">syntax helper</param>
        public GotoLabelSyntaxCreator(ISyntaxFactory syntaxFactory, ISyntaxHelper syntaxHelper)
            : base(syntaxFactory)
        {
            // The helper is kept for the life of the creator, which is registered as a singleton.
            mSyntaxHelper = syntaxHelper;
        }

        #endregion

        #region Public Properties

        #endregion

        #region Protected Properties

        #endregion

        #region Private Properties

        #endregion

        #region Public Methods

        #endregion

        #region Internal Methods

        #endregion

        #region Protected Methods

        #endregion

        #region Private Methods

        #endregion

        #region Data Members

        /// <summary>
        /// Shared parser helper that pulls the label name out of the goto-style token block.
        /// </summary>
        private readonly ISyntaxHelper mSyntaxHelper;

        #endregion

        #region Overrides

        #endregion

        #region Events

        #endregion

        #region Implementation of BaseSyntaxCreator<GotoLabelSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // Medium, the same level as GotoSyntaxCreator.
            get { return SyntaxCreatorPriority.Medium; }
        }

        /// <summary>
        /// Parses a goto label syntax
        /// </summary>
        /// <param name="tokens">tokens</param>
        /// <param name="parentSyntaxType">parent syntax type</param>
        /// <param name="syntax">syntax object</param>
        /// <returns>true if success, false otherwise</returns>
        protected internal override bool TryCreateInternal(TokenBlock tokens, System.Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            // Needs at least the marker and a name, so a bare "@" is declined.
            if (tokens.NonTrivia.Count < 2)
            {
                return false;
            }

            // Indexes the raw block, not NonTrivia, so a block whose first token is trivia is
            // declined here.
            var first = tokens[0];
            if (first.TokenType != TokenType.At)
            {
                return false;
            }

            string label;
            // The helper receives the whole block, including the At token, and reports failure
            // through its bool result.
            if (!mSyntaxHelper.GetIdentifierForGotoTokens(tokens, out label))
            {
                return false;
            }

            // No trivia from the source tokens is attached to the created syntax.
            syntax = new GotoLabelSyntax(new IdentifierSyntax(label));
            return true;
        }

        #endregion
    }
}
