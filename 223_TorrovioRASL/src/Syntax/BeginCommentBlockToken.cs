namespace Torrovio.RASL.Syntax
{
    public class BeginCommentBlockToken : TokenSyntax
    {
        public override string Value
        {
            get { return "/*"; }
        }
    }
}
