namespace Torrovio.RASL.Syntax
{
    public class AtToken : TokenSyntax
    {
        public override string Value
        {
            get { return "@"; }
        }
    }
}
