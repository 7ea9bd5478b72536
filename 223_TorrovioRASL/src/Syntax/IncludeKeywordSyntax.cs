/*
 * Keyword node for Keyword.Include whose ToString always renders the fixed text "include".
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class IncludeKeywordSyntax : KeywordSyntax
    {
        public IncludeKeywordSyntax() : base(Keyword.Include)
        {
        }

        public override string ToString()
        {
            return "include";
        }
    }
}
