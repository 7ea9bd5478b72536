/*
 * Leaf whose rendered text is exactly its abstract Value.
 */
namespace Torrovio.RASL.Syntax
{
    public abstract class TokenSyntax : Syntax
    {
        public abstract string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }
}
