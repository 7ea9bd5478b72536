/*
 * Builds the syntax for one parameter declaration: an optional modifier keyword, a type name, a
 * parameter name and an optional default value. These are stored both as properties and as ordered
 * child parts for rendering. The string-based constructors wrap the names in IdentifierSyntax and
 * forward to the main constructor, which checks the inputs and lays out the parts. Any space
 * between keyword, type and name comes from SyntaxList's insertion rule, not from this class.
 */
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class ParameterDeclarationSyntax : SyntaxNode
    {
        public ParameterDeclarationSyntax(ParameterModifier modifier, string paramTypeName, string paramName)
            : this(modifier == ParameterModifier.None ? null : new KeywordSyntax(Keyword.Out),new IdentifierSyntax(paramTypeName), new IdentifierSyntax(paramName), null)
        {
        }

        public ParameterDeclarationSyntax(ParameterModifier modifier, string paramTypeName, string paramName, Syntax defaultValue)
            : this(modifier == ParameterModifier.None ? null : new KeywordSyntax(Keyword.Out), new IdentifierSyntax(paramTypeName), new IdentifierSyntax(paramName), defaultValue)
        {
        }

        /// <summary>
        /// Type and name are required and throw ArgumentNullException when null. A null modifier or
        /// default value is left out of the parts.
        /// </summary>
        public ParameterDeclarationSyntax(KeywordSyntax modifierKeyword, IdentifierSyntax typeNameIdentifier, IdentifierSyntax nameIdentifier, Syntax defaultValue = null)
        {
            ModifierKeyword = modifierKeyword;
            ParameterTypeName = typeNameIdentifier ?? throw new System.ArgumentNullException(nameof(typeNameIdentifier));
            ParameterName = nameIdentifier ?? throw new System.ArgumentNullException(nameof(nameIdentifier));
            DefaultValue = defaultValue;
            if (ModifierKeyword != null) SyntaxParts.Add(ModifierKeyword);
            SyntaxParts.Add(ParameterTypeName);
            SyntaxParts.Add(ParameterName);
            // A default value renders after the name as a space, the assignment token, a space,
            // then the value.
            if (DefaultValue != null)
            {
                SyntaxParts.Add(TriviaFactory.Space);
                SyntaxParts.Add(new AssignmentToken());
                SyntaxParts.Add(TriviaFactory.Space);
                SyntaxParts.Add(DefaultValue);
            }
        }

        public KeywordSyntax ModifierKeyword { get; }
        public IdentifierSyntax ParameterTypeName { get; }

        public IdentifierSyntax ParameterName { get; }

        public Syntax DefaultValue { get; }
    }
}
