namespace Torrovio.RASL.Syntax
{
    public class EndCommentBlockToken : TokenSyntax
    {
        public override string Value
        {
            get { return "*/"; }
        }
    }
}
