namespace Torrovio.RASL.Syntax
{
    public class CloseParenthesesToken : TokenSyntax
    {
        public override string Value
        {
            get { return ")"; }
        }
    }
}
