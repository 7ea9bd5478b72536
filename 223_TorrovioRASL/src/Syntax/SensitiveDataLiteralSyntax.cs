/*
 * String literal built with no arguments, holding the fixed placeholder text as its value.
 */
namespace Torrovio.RASL.Syntax
{
    public class SensitiveDataLiteralSyntax : StringLiteralSyntax
    {
        public SensitiveDataLiteralSyntax() : base("<Sensitive data>")
        {
            
        }
    }
}
