namespace Torrovio.RASL.Syntax
{
    public abstract class ComparisonToken : TokenSyntax
    {
    }
}
