/*
 * Try keyword whose ToString always yields the text try, regardless of base rendering.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class TryKeywordSyntax : KeywordSyntax
    {
        public TryKeywordSyntax() : base(Keyword.Try)
        {
            
        }

        public override string ToString()
        {
            return "try";
        }
    }
}
