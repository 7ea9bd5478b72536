/*
 * Parses label declarations through the shared ParameterizedFunctionSyntaxCreator flow, keyed on
 * the Label token type. It overrides only priority and the final construction step. That step
 * receives the parsed name, parameter list, optional identifier list and body, and turns them into
 * a LabelSyntax.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates label syntax
    /// </summary>
    [Service(typeof(ILabelSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class LabelSyntaxCreator : ParameterizedFunctionSyntaxCreator<LabelSyntax>, ILabelSyntaxCreator
    {
        #region Implementation of ParameterizedFunctionSyntaxCreator<LabelSyntax>

        /// <summary>
        /// The token type for the keyword
        /// </summary>
        protected override TokenType KeywordTokenType { get; } = TokenType.Label;

        #endregion

        #region Constructors

        public LabelSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        #endregion

        #region Overrides of BaseSyntaxCreator<LabelSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // High priority.
            get { return SyntaxCreatorPriority.High; }
        }

        /// <summary>
        /// Called with the already parsed pieces. A label must not carry the optional identifier
        /// list: when one is present it throws ApplicationException instead of silently dropping
        /// it. Otherwise the name, parameters and body go straight into the LabelSyntax.
        /// </summary>
        protected override ParameterizedFunctionSyntax CreateSyntax(IdentifierSyntax identifierSyntax, ParameterListDeclarationSyntax parameterListSyntax, IdentifierListSyntax identifierList, BodySyntax bodySyntax)
        {
            if (identifierList != null)
            {
                throw new System.ApplicationException("Label syntax does not support optional identifier list.");
            }
            return new LabelSyntax(identifierSyntax, parameterListSyntax, bodySyntax);
        }

        #endregion
    }
}
