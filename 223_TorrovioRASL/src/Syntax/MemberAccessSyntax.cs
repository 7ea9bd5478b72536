/*
 * Base for member-access statements, whose cast type name comes from the identifier that
 * subclasses supply.
 */
namespace Torrovio.RASL.Syntax
{
    public abstract class MemberAccessSyntax : StatementSyntax, ICastTypeNameSyntax
    {
        public abstract IdentifierSyntax Identifier { get; }

        public string CastTypeName => this.Identifier.CastTypeName;
    }
}
