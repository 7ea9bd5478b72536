/*
 * Statement node for a bare keyword, rendered as the keyword name followed by a semicolon.
 */
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class KeywordStatementSyntax : SyntaxNode
    {
        /// <summary>
        /// No syntax parts are added. ToString builds the text directly from Keyword.
        /// </summary>
        public KeywordStatementSyntax(Keyword keyword)
        {
            this.Keyword = keyword;
        }

        public Keyword Keyword { get; }

        public override bool RequiresSpace => true;

        public override string ToString()
        {
            return this.Keyword.GetKeywordName() + ";";
        }
    }
}
