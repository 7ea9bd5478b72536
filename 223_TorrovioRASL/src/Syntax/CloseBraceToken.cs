namespace Torrovio.RASL.Syntax
{
    public class CloseBraceToken : TokenSyntax
    {
        public override string Value
        {
            get { return "}"; }
        }
    }
}
