/*
 * Leaf node for a language keyword. ToString returns the keyword's name, and RequiresSpace is
 * always true.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class KeywordSyntax : Syntax
    {
        public KeywordSyntax(Keyword keyword)
        {
            this.Keyword = keyword;
        }

        public Keyword Keyword { get; }

        public override bool RequiresSpace => true;

        public override string ToString()
        {
            return this.Keyword.GetKeywordName();
        }
    }
}
