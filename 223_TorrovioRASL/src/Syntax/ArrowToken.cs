namespace Torrovio.RASL.Syntax
{
    public class ArrowToken : TokenSyntax
    {
        public override string Value
        {
            get { return "=>"; }
        }
    }
}
