namespace Torrovio.RASL.Syntax
{
    public class CommaToken : TokenSyntax
    {
        public override string Value
        {
            get { return ","; }
        }
    }
}
