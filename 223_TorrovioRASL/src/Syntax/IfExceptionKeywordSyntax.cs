/*
 * Keyword node for Keyword.IfException whose ToString renders the fixed text "try".
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class IfExceptionKeywordSyntax : KeywordSyntax
    {
        public IfExceptionKeywordSyntax() : base(Keyword.IfException)
        {
        }

        public override string ToString()
        {
            return "try";
        }
    }
}
