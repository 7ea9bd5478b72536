using System.Collections.Generic;
using System.Linq;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// catch { on(ExceptionType) { ... } ... statements }
    /// </summary>
    public class CatchSyntax : SyntaxNode, IBodyContainer
    {
        public CatchSyntax()
        {
            Body = new BodySyntax();

            SyntaxParts.Add(new KeywordSyntax(Keyword.Catch));
            SyntaxParts.AddNewLine();
            SyntaxParts.Add(Body);
        }

        public BodySyntax Body { get; }

        /// <summary>
        /// The on(ExceptionType) handlers placed directly in the body.
        /// </summary>
        public IEnumerable<OnSyntax> OnHandlers => Body.SyntaxParts.OfType<OnSyntax>();
    }
}
