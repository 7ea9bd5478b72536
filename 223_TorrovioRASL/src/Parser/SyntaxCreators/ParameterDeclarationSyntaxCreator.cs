/*
 * Parses one parameter declaration, `[out] Type name`, and only when the parent is a
 * ParameterListDeclarationSyntax. The only keyword allowed is `out`. The type and name are parsed
 * by the factory as identifiers, and the whitespace before each is reapplied as its leading
 * trivia. Declarations built here never carry a default value.
 */
using System;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser;
using Torrovio.RASL.Parser.SyntaxCreators;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(IParameterDeclarationSyntaxCreator))]
    public class ParameterDeclarationSyntaxCreator : BaseSyntaxCreator<ParameterDeclarationSyntax>, IParameterDeclarationSyntaxCreator
    {
        public ParameterDeclarationSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
        }

        public override SyntaxCreatorPriority Priority
        {
            get
            {
                return SyntaxCreatorPriority.Medium;
            }
        }

        protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            // An exact type comparison, so only direct children of a declaration list are handled;
            // parameter lists and lambdas are left to other creators.
            if (parentSyntaxType != typeof(ParameterListDeclarationSyntax))
            {
                return false;
            }

            TokenBlock firstWSPrefix = null;
            KeywordSyntax keyword = null;
            TokenBlock declarationTokens = tokens;

            Token first = tokens.First();
            // Any keyword other than `out` in first position is an error, not a fallback.
            if (first.IsKeyword)
            {
                if (first.TokenType != TokenType.OutParam)
                {
                    throw new SyntaxException("Expected 'out' keyword.", tokens.NonTrivia[0].Index);
                }

                keyword = new OutKeywordSyntax();
                // TrimLeadingTrivia separates the whitespace between `out` and the type so it can
                // be restored on the type name.
                declarationTokens = tokens.After(first).TrimLeadingTrivia(out firstWSPrefix);
            }

            Token typeToken = declarationTokens.FirstOrDefault();
            IdentifierSyntax paramType = CreateChildSyntax(typeToken) as IdentifierSyntax;
            if (paramType == null)
            {
                throw new SyntaxException("Expected parameter type name.", tokens.NonTrivia[0].Index);
            }

            Token nameToken = declarationTokens.NextNonTrivia(typeToken, out var paramNameWSPrefix);
            IdentifierSyntax paramName = CreateChildSyntax(nameToken) as IdentifierSyntax;
            if (paramName == null)
            {
                throw new SyntaxException("Expected parameter name.");
            }

            // The explicit cast to Syntax picks the constructor overload that takes a default
            // value, passing none.
            ParameterDeclarationSyntax result = new ParameterDeclarationSyntax(keyword, paramType, paramName, (Syntax.Syntax)null);
            // Type-name trivia exists only when an `out` keyword was consumed.
            if (firstWSPrefix != null)
            {
                result.ParameterTypeName.ReplaceLeadingTrivia(firstWSPrefix.ToString());
            }
            result.ParameterName.ReplaceLeadingTrivia(paramNameWSPrefix.ToString());
            syntax = result;
            return true;
        }
    }
}
