/*
 * Recognises a goto statement: the raw first token must carry the Goto keyword and at least one
 * more non-trivia token must follow. The target label is read by the injected syntax helper's
 * GetIdentifierForGotoTokens, the same call GotoLabelSyntaxCreator uses. The result is a
 * GotoSyntax wrapping an IdentifierSyntax. Every mismatch returns false rather than throwing.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Parses goto syntax
    /// </summary>
    [Service(typeof(IGotoSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class GotoSyntaxCreator : BaseSyntaxCreator<GotoSyntax>, IGotoSyntaxCreator
    {
        #region Constants & Statics

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of <see cref="GotoSyntaxCreator"/> with the specified 
        /// syntax factory and syntax helper
        /// </summary>
        /// <param name="syntaxFactory">syntax factory</param>
        /// <param name="syntaxHelper">syntax helper</param>
        public GotoSyntaxCreator(ISyntaxFactory syntaxFactory, ISyntaxHelper syntaxHelper)
            : base(syntaxFactory)
        {
            // Stored once; the creator is a singleton, so all parses share this helper.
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
        /// Helper that extracts the target label name from the goto token block.
        /// </summary>
        private readonly ISyntaxHelper mSyntaxHelper;

        #endregion

        #region Overrides

        #endregion

        #region Events

        #endregion

        #region Implementation of BaseSyntaxCreator<GotoSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // Medium, matching GotoLabelSyntaxCreator.
            get { return SyntaxCreatorPriority.Medium; }
        }

        /// <summary>
        /// Returns true with a GotoSyntax when the block is a goto followed by a label the helper
        /// accepts, and false otherwise.
        /// </summary>
        protected internal override bool TryCreateInternal(TokenBlock tokens, System.Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            // A lone "goto" with no target is declined, not reported as an error.
            if (tokens.NonTrivia.Count < 2)
            {
                return false;
            }

            var first = tokens[0];
            // Compares the Keyword value on the raw first token, so leading trivia makes the block
            // fail this check.
            if (first.Keyword != Keyword.Goto)
            {
                return false;
            }

            string label;
            // The whole block, including the goto keyword, is passed to the helper.
            if (!mSyntaxHelper.GetIdentifierForGotoTokens(tokens, out label))
            {
                return false;
            }

            // Only the label text is kept; the source trivia is not carried onto the syntax.
            var syntaxGoto = new GotoSyntax(new IdentifierSyntax(label));
            syntax = syntaxGoto;
            return true;
        }

        #endregion
    }
}
