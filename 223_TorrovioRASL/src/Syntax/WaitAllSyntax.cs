/*
 * Wait-all node. The shorter constructors pass null for the parameter list and, with no arguments,
 * for the body too.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class WaitAllSyntax : BaseWaitSyntax
    {
        public WaitAllSyntax() : this(null)
        {
        }

        public WaitAllSyntax(BodySyntax bodySyntax) : this(null, bodySyntax)
        {
        }

        public WaitAllSyntax(ParameterListSyntax parameterList, BodySyntax bodySyntax) : base(Parser.Keyword.WaitAll, parameterList, bodySyntax)
        {
        }
    }
}
