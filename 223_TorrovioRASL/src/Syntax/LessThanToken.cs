/*
 * Comparison token whose fixed text is "<".
 */
namespace Torrovio.RASL.Syntax
{
    public class LessThanToken : ComparisonToken
    {
        public override string Value { get { return "<"; } }
    }
}
