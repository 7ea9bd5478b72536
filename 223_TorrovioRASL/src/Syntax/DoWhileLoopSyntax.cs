using System.Collections.Generic;
using Torrovio.Controls;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class DoWhileLoopSyntax : BaseBranchingSyntax
    {
        public DoWhileLoopSyntax(BodySyntax body) : base(new KeywordSyntax(Keyword.DoWhileLoop), new ParameterListSyntax(), body)
        {
        }

        public override System.Type ConnectableHostType => typeof(DoWhileLoop);

        public override IEnumerable<string> InputPropertyNames => new string[] { };

        public override IEnumerable<string> EventNames => new[] { "Do", "While", "Completed" };
    }
}
