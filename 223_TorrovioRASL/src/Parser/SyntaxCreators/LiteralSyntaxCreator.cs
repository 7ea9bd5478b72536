/*
 * Parses a single string, boolean, numeric or null literal token, optionally preceded by a
 * parenthesized cast such as `(Type) value`. The cast name must resolve through
 * ITypeResolutionService or the creator returns false. Casts to Color or DateTime produce
 * dedicated literal nodes from the raw value text. Any other resolved cast is kept as the
 * literal's CastTypeName after the value token is classified.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser;
using Torrovio.RASL.Parser.SyntaxCreators;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(ILiteralSyntaxCreator))]
    public class LiteralSyntaxCreator : BaseSyntaxCreator<LiteralSyntax>, ILiteralSyntaxCreator
    {
        /// <summary>
        /// Used only to check that a cast name resolves to a Type; the resolved Type is compared
        /// only against Color and DateTime.
        /// </summary>
        private readonly ITypeResolutionService mTypeResolutionService;

        public LiteralSyntaxCreator(ISyntaxFactory syntaxFactory, ITypeResolutionService typeResolutionService)
            : base(syntaxFactory)
        {
            this.mTypeResolutionService = typeResolutionService;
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

            // A bare literal has 1 non-trivia token. A cast form has 4: `(`, the type name, `)`
            // and the value. Any other count is declined.
            if (tokens.NonTrivia.Count != 1 && tokens.NonTrivia.Count != 4)
            {
                return false;
            }

            string cast = null;
            LiteralSyntax result;

            // The block is treated as a cast only when it starts with `(` and that parenthesis has
            // a matching `)`.
            if (tokens[0].TokenType == TokenType.OpenParenthesis && tokens.NextMatching(tokens[0]) != null)
            {
                TokenBlock typeTokens = tokens.Between(TokenType.OpenParenthesis, TokenType.CloseParenthesis);
                if (typeTokens == null || typeTokens.Count == 0)
                {
                    return false;
                }

                // The cast name comes from the token text between the parentheses; for `(int) 5`
                // it is "int".
                string typeName = typeTokens.ToString().Trim();
                if (string.IsNullOrWhiteSpace(typeName))
                {
                    return false;
                }

                Type resolvedType = this.mTypeResolutionService.GetType(typeName, throwOnError: false);
                if (resolvedType == null)
                {
                    return false;
                }

                // Everything after the matching `)` is the value; Color and DateTime use its text
                // unchanged.
                TokenBlock valueTokens = tokens.After(tokens.NextMatching(tokens[0]));

                if (resolvedType == typeof(Color))
                {
                    syntax = new ColorLiteralSyntax(valueTokens.ToString());
                    return true;
                }

                if (resolvedType == typeof(DateTime))
                {
                    syntax = new DateTimeLiteralSyntax(valueTokens.ToString());
                    return true;
                }

                // Parsing continues on the value tokens so the literal classification below sees
                // the value, not the cast.
                cast = typeName;
                tokens = valueTokens;
            }

            // Strips one leading and one trailing quote, then unescapes only `\\` and `\"`. For
            // example, the token `"a\"b"` becomes `a"b`, and other escapes stay as written.
            if (tokens[0].TokenType == TokenType.StringLiteral)
            {
                string str = tokens[0].Value;
                if (str.StartsWith("\"")) str = str.Substring(1);
                if (str.EndsWith("\"") && str.Length > 0) str = str.Substring(0, str.Length - 1);
                str = str.Replace("\\\\", "\\");
                str = str.Replace("\\\"", "\"");
                result = new StringLiteralSyntax(str);
            }
            else if (tokens[0].TokenType == TokenType.BooleanLiteral)
            {
                result = new BooleanLiteralSyntax(tokens[0].Value);
            }
            else if (tokens[0].TokenType == TokenType.NumericLiteral)
            {
                result = new NumericLiteralSyntax(tokens[0].Value);
            }
            else if (tokens[0].TokenType == TokenType.NullLiteral)
            {
                result = new NullLiteralSyntax();
            }
            else
            {
                // Any other token type, such as an identifier, is not a literal and is left to
                // other creators.
                return false;
            }

            // The cast is attached only after a literal node exists, so an unrecognized value
            // still returns false.
            if (!string.IsNullOrWhiteSpace(cast))
            {
                result.CastTypeName = cast;
            }

            syntax = result;
            return true;
        }
    }
}
