using System.Collections.Generic;
using System.Linq;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// keyword(parameters) [initializer] { case X: { ... } ... default: { ... } }
    /// </summary>
    public abstract class BaseSwitchSyntax : BaseBlockSyntax, IBodyContainer
    {
        protected BaseSwitchSyntax(Keyword keyword, ParameterListSyntax parameterList)
        {
            this.ParameterList = parameterList ?? new ParameterListSyntax();
            this.Body = new BodySyntax();

            this.SyntaxParts.Add(new KeywordSyntax(keyword));
            this.SyntaxParts.Add(this.ParameterList);
            this.SyntaxParts.AddNewLine();
            this.SyntaxParts.Add(this.Body);
        }

        public ParameterListSyntax ParameterList { get; }
        public BodySyntax Body { get; }
        public InitializerSyntax Initializer => this.SyntaxParts.OfType<InitializerSyntax>().FirstOrDefault();

        public IEnumerable<CaseSyntax> Cases => this.Body.SyntaxParts.OfType<CaseSyntax>();

        /// <summary>
        /// Null when the switch has no default case.
        /// </summary>
        public DefaultCaseSyntax DefaultCase => this.Body.SyntaxParts.OfType<DefaultCaseSyntax>().FirstOrDefault();
    }
}
