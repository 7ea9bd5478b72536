/*
 * Placeholder token rendered as "_", optionally preceded by a parenthesized cast type name, as in
 * (int)_.
 */
namespace Torrovio.RASL.Syntax
{
    public class NotConnectedSyntax : TokenSyntax, ICastTypeNameSyntax
    {
        public NotConnectedSyntax() : this(null)
        {
        }

        public NotConnectedSyntax(string castTypeName)
        {
            this.CastTypeName = castTypeName;
        }

        public override string Value => "_";

        public string CastTypeName { get; }

        public override string ToString()
        {
            // A blank or whitespace cast name is ignored, and the bare underscore is returned.
            if (string.IsNullOrWhiteSpace(this.CastTypeName))
            {
                return this.Value;
            }

            return "(" + this.CastTypeName + ")" + this.Value;
        }
    }
}
