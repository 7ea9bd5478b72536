/*
 * Keyword node for Keyword.Goto whose ToString always renders the fixed text "goto".
 */
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class GotoKeywordSyntax : KeywordSyntax
    {
        public GotoKeywordSyntax() : base(Keyword.Goto)
        {
        }

        public override string ToString()
        {
            return "goto";
        }
    }
}
