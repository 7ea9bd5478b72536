/*
 * Keyword node for Keyword.Out whose ToString always renders the fixed text "out".
 */
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class OutKeywordSyntax : KeywordSyntax
    {
        public OutKeywordSyntax() : base(Keyword.Out)
        {
        }

        public override string ToString()
        {
            return "out";
        }
    }
}
