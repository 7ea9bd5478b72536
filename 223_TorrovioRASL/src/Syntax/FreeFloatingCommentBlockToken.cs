/*
 * Token with the fixed text "~", marking a free-floating comment block.
 */
namespace Torrovio.RASL.Syntax
{
    public class FreeFloatingCommentBlockToken : TokenSyntax
    {
        public override string Value
        {
            get { return "~"; }
        }
    }
}
