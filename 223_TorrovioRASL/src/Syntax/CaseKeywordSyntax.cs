using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class CaseKeywordSyntax : KeywordSyntax
    {
        public CaseKeywordSyntax() : base(Keyword.Case)
        {
        }

        public override string ToString()
        {
            return "case";
        }
    }
}
