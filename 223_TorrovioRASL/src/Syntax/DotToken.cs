namespace Torrovio.RASL.Syntax
{
    public class DotToken : TokenSyntax
    {
        public override string Value
        {
            get { return "."; }
        }
    }
}
