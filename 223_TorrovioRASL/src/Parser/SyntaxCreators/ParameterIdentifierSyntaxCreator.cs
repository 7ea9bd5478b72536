/*
 * Parses references of the form `param[key]`, optionally followed by a dotted member path, into a
 * ParameterIdentifierSyntax. The first four tokens must be an identifier, `[`, an identifier and
 * `]`, with no whitespace between them, because Next is used rather than NextNonTrivia. A trailing
 * path is turned back into text, stripped of its leading dots, re-tokenized with ITokenizer and
 * parsed by the factory as the subscript.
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
    [Service(typeof(IParameterIdentifierSyntaxCreator), Type = ServiceType.Prototype)]
    public class ParameterIdentifierSyntaxCreator : BaseSyntaxCreator<ParameterIdentifierSyntax>, IParameterIdentifierSyntaxCreator
    {
        /// <summary>
        /// Used only to re-tokenize the member path after the closing bracket.
        /// </summary>
        private readonly ITokenizer mTokenizer;

        public ParameterIdentifierSyntaxCreator(ISyntaxFactory syntaxFactory, ITokenizer tokenizer)
            : base(syntaxFactory)
        {
            this.mTokenizer = tokenizer;
        }

        public override SyntaxCreatorPriority Priority
        {
            get
            {
                // Low, the lowest level reported by the creators in this document.
                return SyntaxCreatorPriority.Low;
            }
        }

        protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;
            // Fewer than four tokens cannot hold `name[key]`.
            if (tokens.Count < 4)
            {
                return false;
            }

            Token parameterToken = tokens.First();
            if (parameterToken.TokenType != TokenType.Identifier)
            {
                return false;
            }

            // Next does not skip trivia, so `p [k]` and `p[ k ]` do not match.
            Token bracketToken = tokens.Next(parameterToken);
            if (bracketToken.TokenType != TokenType.OpenBracket)
            {
                return false;
            }

            Token identifierToken = tokens.Next(bracketToken);
            if (identifierToken.TokenType != TokenType.Identifier)
            {
                return false;
            }

            Token endToken = tokens.Next(identifierToken);
            if (endToken.TokenType != TokenType.CloseBracket)
            {
                return false;
            }

            // Handle trailing member access
            Syntax.Syntax subscript = null;
            Token dereferenceToken = tokens.NextNonTrivia(endToken, out TokenBlock _);
            if (dereferenceToken != null)
            {
                // Anything after `]` must be an identifier starting with "."; any other trailing
                // token declines the whole block.
                if (dereferenceToken.TokenType != TokenType.Identifier || !dereferenceToken.Value.StartsWith("."))
                {
                    return false;
                }

                // For `p[k].Items.Count`, the text ".Items.Count" becomes "Items.Count" before it
                // is tokenized and parsed as the subscript.
                string subscripts = tokens.AfterAndIncluding(dereferenceToken).ToString().TrimStart('.');

                TokenBlock collectionTokenBlock = mTokenizer.Tokenize(subscripts).TrimTrivia();
                subscript = CreateChildSyntax(collectionTokenBlock);
            }

            // Both identifiers are built directly from token text rather than through the factory.
            syntax = new ParameterIdentifierSyntax(new IdentifierSyntax(parameterToken.Value), new IdentifierSyntax(identifierToken.Value), subscript);
            return true;
        }
    }
}
