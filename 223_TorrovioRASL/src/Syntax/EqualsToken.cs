/*
 * Comparison token for equality; its Value is always the two-character text ==.
 */
namespace Torrovio.RASL.Syntax
{
    public class EqualsToken : ComparisonToken
    {
        public override string Value
        {
            get { return "=="; }
        }
    }
}
