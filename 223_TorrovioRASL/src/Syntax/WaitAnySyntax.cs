/*
 * Wait-any node. The shorter constructors pass null for the parameter list and, with no arguments,
 * for the body too.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class WaitAnySyntax : BaseWaitSyntax
    {
        public WaitAnySyntax(ParameterListSyntax parameterList, BodySyntax bodySyntax) : base(Parser.Keyword.WaitAny, parameterList, bodySyntax)
        {
        }

        public WaitAnySyntax() : this(null)
        {
        }

        public WaitAnySyntax(BodySyntax bodySyntax) : this(null, bodySyntax)
        {
        }
    }
}
