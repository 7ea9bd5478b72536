/*
 * Keyword node for Keyword.Label whose ToString always renders the fixed text "label".
 */
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class LabelKeywordSyntax : KeywordSyntax
    {
        public LabelKeywordSyntax() : base(Keyword.Label)
        {
        }

        public override string ToString()
        {
            return "label";
        }
    }
}
