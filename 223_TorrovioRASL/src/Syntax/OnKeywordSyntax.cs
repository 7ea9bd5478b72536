/*
 * Keyword node for Keyword.On whose ToString always renders the fixed text "on".
 */
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class OnKeywordSyntax : KeywordSyntax
    {
        public OnKeywordSyntax() : base(Keyword.On)
        {
        }

        public override string ToString()
        {
            return "on";
        }
    }
}
