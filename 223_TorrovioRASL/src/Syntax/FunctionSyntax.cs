/*
 * Block node exposing a body that only subclasses can set.
 */
namespace Torrovio.RASL.Syntax
{
    public class FunctionSyntax : BaseBlockSyntax, IBodyContainer
    {
        public BodySyntax Body { get; protected set; }
    }
}
