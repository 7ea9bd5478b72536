/*
 * Keyword node for Keyword.EntryPoint whose ToString always renders the fixed text "entryPoint".
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class EntryPointKeywordSyntax : KeywordSyntax
    {
        public EntryPointKeywordSyntax() : base(Keyword.EntryPoint)
        {
        }

        public override string ToString()
        {
            return "entryPoint";
        }
    }
}
