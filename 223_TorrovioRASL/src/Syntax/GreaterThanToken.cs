/*
 * Comparison token whose fixed text is ">".
 */
namespace Torrovio.RASL.Syntax
{
    public class GreaterThanToken : ComparisonToken
    {
        public override string Value => ">";
    }
}
