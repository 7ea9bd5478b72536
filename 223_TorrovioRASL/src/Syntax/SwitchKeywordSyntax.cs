/*
 * Switch keyword whose ToString always yields the text switch, regardless of base rendering.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class SwitchKeywordSyntax : KeywordSyntax
    {
        public SwitchKeywordSyntax() : base(Keyword.Switch)
        {
            
        }

        public override string ToString()
        {
            return "switch";
        }
    }
}
