/*
 * Recognizes lambda expressions of the form `params => body`, but only when the parent being
 * parsed is a parameter list, and splits the token block at the first arrow. The left side can be
 * a lone `_` for no parameters, a single `Type name` declaration, or a parenthesized,
 * comma-separated list of declarations. Each declaration may carry `= default`. The body and any
 * default values are handed back to the syntax factory through CreateChildSyntax. A left side that
 * does not parse returns false so other creators can try the same tokens, while a valid left side
 * with an unparseable body throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Parser.SyntaxCreators;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(ILambdaExpressionSyntaxCreator), Type = ServiceType.Prototype)]
    public class LambdaExpressionSyntaxCreator : BaseSyntaxCreator<LambdaExpressionSyntax>, ILambdaExpressionSyntaxCreator
    {
        public LambdaExpressionSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
        }

        /// <summary>
        /// Reports High, above the Medium and Low levels reported by the other creators in this
        /// document.
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            get
            {
                return SyntaxCreatorPriority.High;
            }
        }

        /// <summary>
        /// Example: `(int a, int b = 2) =&gt; a` splits into a left side of `(int a, int b = 2)`
        /// and a right side of `a`. The result is a LambdaExpressionSyntax with two declarations
        /// and a body parsed from `a`.
        /// </summary>
        protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            // Lambda bodies should only be constructed within parameter lists
            if (!typeof(ParameterListSyntax).IsAssignableFrom(parentSyntaxType))
            {
                return false;
            }

            // Only the first arrow splits the block, so `int x => y => z` keeps `y => z` on the
            // right for the body parse.
            Token arrowToken = tokens.FirstOrDefault(t => t.TokenType == TokenType.Arrow);
            if (arrowToken == null)
            {
                return false;
            }

            // Trivia is trimmed first so that whitespace-only sides count as empty in the check
            // below.
            TokenBlock left = tokens.Before(arrowToken).TrimTrivia();
            TokenBlock right = tokens.After(arrowToken).TrimTrivia();
            if (left.IsEmpty() || right.IsEmpty())
            {
                return false;
            }

            // If the left side is a discard token, there are no parameters and we can just create a simple lambda with no parameters
            if (IsDiscardParameter(left))
            {
                // A lone `_` on the left produces the parameterless constructor; a missing body is
                // an error, not a fallback.
                Syntax.Syntax bodySyntax = CreateChildSyntax(right);
                if (bodySyntax == null)
                {
                    throw new SyntaxException("Expected lambda body expression.", right.FirstIndex);
                }

                syntax = new LambdaExpressionSyntax(bodySyntax);
                return true;
            }

            // A null or empty list means the left side is not a declaration list, so false is
            // returned and other creators get the tokens.
            List<ParameterDeclarationSyntax> parameters = ParseParameterDeclarations(left);
            if (parameters == null || parameters.Count == 0)
            {
                return false;
            }

            // The left side is known to be valid here, so a body that fails to parse throws
            // instead of returning false.
            Syntax.Syntax body = CreateChildSyntax(right);
            if (body == null)
            {
                throw new SyntaxException("Expected lambda body expression.", right.FirstIndex);
            }

            syntax = new LambdaExpressionSyntax(parameters, body);
            return true;
        }

        /// <summary>
        /// Returns null as soon as any piece fails, so the caller never sees a partial list.
        /// Without parentheses, exactly one declaration is parsed.
        /// </summary>
        private List<ParameterDeclarationSyntax> ParseParameterDeclarations(TokenBlock tokens)
        {
            List<ParameterDeclarationSyntax> parameters = new List<ParameterDeclarationSyntax>();

            Token first = tokens.First();
            if (first.TokenType == TokenType.OpenParenthesis)
            {
                Token last = tokens.LastOrDefault(t => t.TokenType == TokenType.CloseParenthesis);
                if (last == null)
                {
                    return null;
                }

                // Make sure the close parenthesis is the last token to make this a single grouping
                Token afterLast = tokens.NextNonTrivia(last, out TokenBlock _);
                // The last `)` must also be the last non-trivia token. Text such as `(int a) b`
                // fails, so the parentheses always enclose the whole left side.
                if (afterLast != null)
                {
                    return null;
                }

                // The parentheses themselves are excluded. An empty `()` gives SplitOnComma
                // nothing to group and yields null, so a lambda with no parameters must use `_`.
                TokenBlock inside = tokens.Between(first, last);
                List<TokenBlock> paramBlocks = SplitOnComma(inside);
                if (paramBlocks == null)
                {
                    return null;
                }

                foreach (TokenBlock paramBlock in paramBlocks)
                {
                    ParameterDeclarationSyntax param = ParseSingleParameterDeclaration(paramBlock.TrimTrivia());
                    if (param == null)
                    {
                        return null;
                    }

                    parameters.Add(param);
                }
            }
            else
            {
                ParameterDeclarationSyntax param = ParseSingleParameterDeclaration(tokens);
                if (param == null)
                {
                    return null;
                }

                parameters.Add(param);
            }

            return parameters;
        }

        /// <summary>
        /// Accepts `Type name` or `Type name = value`. For example, `int count = 5` gives type
        /// "int", name "count", and a default parsed from `5`. Any other shape returns null.
        /// </summary>
        private ParameterDeclarationSyntax ParseSingleParameterDeclaration(TokenBlock tokens)
        {
            // Empty parameter syntax is invalid for lambdas, but we should never get here anyway
            if (tokens.Count == 0)
            {
                return null;
            }

            TokenBlock trimmed = tokens.TrimTrivia();

            Token first = trimmed.First();
            if (first.TokenType != TokenType.Identifier)
            {
                return null;
            }

            // NextNonTrivia skips the whitespace between type and name. The name must itself be an
            // identifier, so `int 5` fails.
            Token nameToken = trimmed.NextNonTrivia(first, out TokenBlock _);
            Syntax.Syntax bodySyntax;
            if (nameToken == null || nameToken.TokenType != TokenType.Identifier)
            {
                return null;
            }

            Token afterName = trimmed.NextNonTrivia(nameToken, out TokenBlock _);
            if (afterName == null)
            {
                return new ParameterDeclarationSyntax(ParameterModifier.None, first.Value, nameToken.Value);
            }

            if (afterName.TokenType != TokenType.Assign)
            {
                return null;
            }

            // Everything after `=` forms the default value, trimmed of surrounding whitespace.
            TokenBlock afterAssign = trimmed.After(afterName).TrimTrivia();
            if (afterAssign == null || afterAssign.IsEmpty())
            {
                return null;
            }

            // A default that the factory cannot parse returns null rather than throwing. The whole
            // lambda is then declined.
            bodySyntax = CreateChildSyntax(afterAssign);
            if (bodySyntax == null)
            {
                return null;
            }

            return new ParameterDeclarationSyntax(ParameterModifier.None, first.Value, nameToken.Value, bodySyntax);
        }

        /// <summary>
        /// Count includes trivia, so the block must be exactly the one `_` token; callers pass it
        /// already trimmed.
        /// </summary>
        private static bool IsDiscardParameter(TokenBlock tokens)
        {
            return tokens.Count == 1 && tokens.First().Value == "_";
        }

        /// <summary>
        /// Splits on every comma token with no tracking of nested brackets. A leading, trailing or
        /// doubled comma, such as `a,,b`, leaves an empty group, and the whole split returns null.
        /// </summary>
        private static List<TokenBlock> SplitOnComma(TokenBlock tokens)
        {
            List<TokenBlock> groups = new List<TokenBlock>();
            List<Token> currentGroup = new List<Token>();

            foreach (Token token in tokens)
            {
                if (token.TokenType == TokenType.Comma)
                {
                    if (currentGroup.Count == 0)
                    {
                        return null;
                    }

                    groups.Add(new TokenBlock(currentGroup));
                    currentGroup = new List<Token>();
                }
                else
                {
                    currentGroup.Add(token);
                }
            }

            if (currentGroup.Count == 0)
            {
                return null;
            }

            groups.Add(new TokenBlock(currentGroup));
            return groups;
        }
    }
}
