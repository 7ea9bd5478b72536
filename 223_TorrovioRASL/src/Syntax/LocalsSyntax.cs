/*
 * Variable section under the Locals keyword. The parameterless constructor supplies an empty
 * BodySyntax.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class LocalsSyntax : BaseVariableSectionSyntax
    {
        public LocalsSyntax() : this(new BodySyntax())
        {
        }

        public LocalsSyntax(BodySyntax body) : base(Keyword.Locals, body)
        {
        }
    }
}
