/*
 * Exit-point statement node made of the ExitPoint keyword, optionally followed by a space and a
 * name.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class ExitPointSyntax : SyntaxNode
    {
        public ExitPointSyntax() : this((IdentifierSyntax)null)
        {
        }

        /// <summary>
        /// A null or empty name gives the bare keyword form, the same as the parameterless
        /// constructor.
        /// </summary>
        public ExitPointSyntax(string exitName) : this(string.IsNullOrEmpty(exitName) ? null : new IdentifierSyntax(exitName))
        {
        }

        public ExitPointSyntax(IdentifierSyntax identifier)
        {
            this.ExitPointKeyword = new KeywordSyntax(Keyword.ExitPoint);
            this.Identifier = identifier;

            this.SyntaxParts.Add(this.ExitPointKeyword);
            // Identifier stays null in the bare form, so callers must check it before use.
            if (this.Identifier != null)
            {
                this.SyntaxParts.AddSpace();
                this.SyntaxParts.Add(this.Identifier);
            }
        }

        public KeywordSyntax ExitPointKeyword { get; }
        public IdentifierSyntax Identifier { get; }
    }
}
