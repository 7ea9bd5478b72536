namespace Torrovio.RASL.Syntax
{
    public class ColonToken : TokenSyntax
    {
        public override string Value
        {
            get { return ":"; }
        }
    }
}
