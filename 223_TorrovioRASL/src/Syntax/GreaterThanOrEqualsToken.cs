/*
 * Comparison token whose fixed text is ">=".
 */
namespace Torrovio.RASL.Syntax
{
    public class GreaterThanOrEqualsToken : ComparisonToken
    {
        public override string Value => ">=";
    }
}
