/*
 * Parses method calls `name(args)`, optionally preceded by a cast prefix extracted by
 * TryExtractCastPrefix. Chained calls with empty argument lists are folded into one name such as
 * `a().b`. The name becomes an IdentifierSyntax, and the tokens from the final `(` to the end go
 * to the factory as a ParameterListSyntax. When no `(` follows the name it returns false so plain
 * identifiers reach other creators. Once a call is evident, parts that fail to parse throw.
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
    [Service(typeof(IMethodInvokeSyntaxCreator), Type = ServiceType.Prototype)]
    public class MethodInvokeSyntaxCreator : BaseSyntaxCreator<MethodInvokeSyntax>, IMethodInvokeSyntaxCreator
    {
        public MethodInvokeSyntaxCreator(ISyntaxFactory syntaxFactory)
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
            string castTypeName = null;

            TokenBlock workingTokens = tokens;
            Token nameToken = workingTokens.First();

            // A cast prefix is tried only when the first token is not already an identifier, and
            // the token after the cast must then be one.
            if (nameToken.TokenType != TokenType.Identifier)
            {
                if (!TryExtractCastPrefix(tokens, out castTypeName, out workingTokens))
                {
                    return false;
                }
                nameToken = workingTokens.First();
                if (nameToken.TokenType != TokenType.Identifier)
                {
                    return false;
                }
            }

            Token methodNameToken = nameToken;
            string methodName = nameToken.Value;

            // Check if it's a method call with parameters
            Token openParenToken = workingTokens.NextNonTrivia(methodNameToken, out TokenBlock _);

            // Fold chained calls with empty argument lists into the method name, e.g. a().b(...)
            while (openParenToken != null && openParenToken.TokenType == TokenType.OpenParenthesis)
            {
                // Trace for `a().b(x)`: the name starts as "a" and its `()` is empty. The next
                // token is ".b", so the name becomes "a().b". The following `(x)` has arguments,
                // so the loop stops with that `(` as the call's parenthesis.
                Token closeParenToken = workingTokens.NextMatching(openParenToken);
                if (closeParenToken == null)
                {
                    break;
                }

                TokenBlock innerTokens = workingTokens.After(openParenToken).Before(closeParenToken).TrimTrivia();
                // The first parenthesis with arguments ends the chain and becomes the argument
                // list.
                if (innerTokens.Any())
                {
                    break;
                }

                Token nextToken = workingTokens.NextNonTrivia(closeParenToken, out TokenBlock _);
                // Chaining continues only when the next token is an identifier whose text starts
                // with ".".
                if (nextToken == null || nextToken.TokenType != TokenType.Identifier || !nextToken.Value.StartsWith("."))
                {
                    break;
                }

                methodName = $"{methodName}(){nextToken.Value}";
                methodNameToken = nextToken;

                openParenToken = workingTokens.NextNonTrivia(methodNameToken, out TokenBlock _);
            }

            // A name with no following `(` is not a call, so the tokens are left for other
            // creators.
            if (openParenToken == null || openParenToken.TokenType != TokenType.OpenParenthesis)
            {
                // This might be just a simple identifier without method call
                return false;
            }

            // Find matching close parenthesis
            Token closeParen = workingTokens.NextMatching(openParenToken);
            // An unmatched `(` after a name is an error rather than a fallback.
            if (closeParen == null)
            {
                throw new SyntaxException("Expected ')'", openParenToken.Index);
            }

            // Create method name syntax
            IdentifierSyntax methodNameSyntax;
            // A cast is stored on the identifier, and a folded chain is built directly because no
            // single token spells it. Otherwise, the name token is parsed by the factory.
            if (castTypeName != null)
            {
                methodNameSyntax = new IdentifierSyntax(methodName, castTypeName);
            }
            else if (methodName != nameToken.Value)
            {
                // Chained method call
                methodNameSyntax = new IdentifierSyntax(methodName);
            }
            else
            {
                methodNameSyntax = CreateChildSyntax(nameToken) as IdentifierSyntax;
            }
            if (methodNameSyntax == null)
            {
                throw new SyntaxException("Expected identifier syntax.", nameToken.Index);
            }

            // Create parameter list syntax
            TokenBlock parameterTokens = workingTokens.AfterAndIncluding(openParenToken).TrimTrivia();
            // The tokens run from the chosen `(` to the end of the block, so anything after its
            // `)` is included in what the factory must accept as a parameter list.
            ParameterListSyntax parameters = CreateChildSyntax(parameterTokens) as ParameterListSyntax;
            if (parameters == null)
            {
                throw new SyntaxException("Expected parameter list syntax.", parameterTokens.FirstIndex);
            }

            syntax = new MethodInvokeSyntax(methodNameSyntax, parameters);
            return true;
        }
    }
}
