/*
 * Variable section under the Globals keyword. The parameterless constructor supplies an empty
 * BodySyntax.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class GlobalsSyntax : BaseVariableSectionSyntax
    {
        public GlobalsSyntax() : this(new BodySyntax())
        {
        }

        public GlobalsSyntax(BodySyntax body) : base(Keyword.Globals, body)
        {
        }
    }
}
