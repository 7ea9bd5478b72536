/*
 * UseKey keyword whose ToString always yields the text useKey, regardless of base rendering.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class UseKeyKeywordSyntax : KeywordSyntax
    {
        public UseKeyKeywordSyntax() : base(Keyword.UseKey)
        {
            
        }

        public override string ToString()
        {
            return "useKey";
        }
    }
}
