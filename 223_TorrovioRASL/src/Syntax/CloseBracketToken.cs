namespace Torrovio.RASL.Syntax
{
    public class CloseBracketToken : TokenSyntax
    {
        public override string Value
        {
            get { return "]"; }
        }
    }
}
