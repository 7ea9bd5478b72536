/*
 * Comparison token whose fixed text is "<=".
 */
namespace Torrovio.RASL.Syntax
{
    public class LessThanOrEqualsToken : ComparisonToken
    {
        public override string Value { get { return "<="; } }
    }
}
