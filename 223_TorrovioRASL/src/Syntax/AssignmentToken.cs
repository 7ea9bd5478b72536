namespace Torrovio.RASL.Syntax
{
    public class AssignmentToken : TokenSyntax
    {
        public override string Value
        {
            get { return "="; }
        }
    }
}
