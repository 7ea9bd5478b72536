/*
 * Base class for parsers that each try to turn a token block into one kind of syntax.
 * TryCreateSyntax rejects null or empty input and removes a leading async keyword along with the
 * trivia after it. It then hands the rest to the subclass's TryCreateInternal, and on success
 * marks the resulting node async and puts that trivia back. Subclasses parse nested parts through
 * the shared ISyntaxFactory, passing their own SyntaxType as the parent type, so child creators
 * can decline in contexts such as ParameterDeclarationSyntax. Helpers cover an optional bracketed
 * initializer and a parenthesized cast prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RASL.Syntax;
using Torrovio.RASL.Parser.Services;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    public abstract class BaseSyntaxCreator<T> : ISyntaxCreator
        where T : Syntax.Syntax
    {
        /// <summary>
        /// Factory used by every CreateChildSyntax and CreateChildSyntaxList call to dispatch
        /// nested token blocks to the matching creator.
        /// </summary>
        private ISyntaxFactory mSyntaxFactory;

        public abstract SyntaxCreatorPriority Priority { get; }

        /// <summary>
        /// Subclasses return false when the tokens do not start their syntax, so another creator
        /// can be tried. They throw SyntaxException once the syntax is recognized but malformed.
        /// When called through TryCreateSyntax, tokens is non-empty and any leading async has
        /// already been removed.
        /// </summary>
        protected internal abstract bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax);

        protected BaseSyntaxCreator(ISyntaxFactory syntaxFactory)
        {
            mSyntaxFactory = syntaxFactory;
        }

        #region ISyntaxCreator

        /// <summary>
        /// Passed as the parent type when children are parsed, which lets child creators accept or
        /// refuse based on where they appear.
        /// </summary>
        public Type SyntaxType => typeof(T);

        public bool TryCreateSyntax(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            if (tokens is null)
            {
                throw new ArgumentNullException(nameof(tokens));
            }

            if (tokens.Any() == false)
            {
                throw new ArgumentException("Tokens cannot be empty", nameof(tokens));
            }

            TokenBlock trimmedAsyncLeading = null;
            // Only the very first token is checked, so async must open the block with no trivia
            // before it.
            var asyncKeyword = tokens.First().TokenType == TokenType.Async ? tokens.First() : null;
            if (asyncKeyword != null)
            {
                // Everything after async, minus its leading trivia, is what the subclass parses,
                // so the subclass sees the real keyword as its first token.
                var postAsyncKeywordTokens = tokens.After(asyncKeyword);
                // Trim leading trivia
                tokens = postAsyncKeywordTokens.TrimLeadingTrivia(out trimmedAsyncLeading);
            }
            bool success = TryCreateInternal(tokens, parentSyntaxType, out syntax);

            // Now that the body of the method has successfully been parsed, set the async keyword
            if (success && asyncKeyword != null

                && syntax is SyntaxNode node)
            {
                node.MakeAsync();
                // The whitespace that followed async in the source becomes trailing trivia of the
                // keyword, so it is kept in the tree.
                node.AsyncKeyword.ReplaceTrailingTrivia(trimmedAsyncLeading.ToString());
            }

            return success;
        }

        #endregion ISyntaxCreator

        /// <summary>
        /// Parses a nested block through the factory, with this creator's type as the parent. Null
        /// or empty input yields null instead of an error.
        /// </summary>
        protected internal Syntax.Syntax CreateChildSyntax(TokenBlock tokens)
        {
            if ((tokens == null) || tokens.IsEmpty())
            {
                return null;
            }

            // A block that holds real tokens must already be trimmed of trivia on both sides, so
            // callers call TrimTrivia or TrimLeadingTrivia first. A block made only of trivia
            // skips this check.
            if (tokens.NonTrivia.Any())
            {
                var leadingTrivia = tokens.GetLeadingTrivia();
                if (leadingTrivia.Any())
                {
                    throw new ApplicationException("Token block should not have leading trivia");
                }

                var trailingTrivia = tokens.GetTrailingTrivia();
                if (trailingTrivia.Any())
                {
                    throw new ApplicationException("Token block should not have trailing trivia");
                }
            }

            return mSyntaxFactory.CreateSyntax(tokens, SyntaxType, true);
        }

        /// <summary>
        /// Wraps a single token in its own block and parses it as a child; a null token yields
        /// null.
        /// </summary>
        protected internal Syntax.Syntax CreateChildSyntax(Token token)
        {
            if (token == null)
            {
                return null;
            }

            var result = mSyntaxFactory.CreateSyntax(new TokenBlock(new[] { token }), SyntaxType, true);
            return result == null ? null : result;
        }

        /// <summary>
        /// Parses a sequence of statements into several child syntaxes, as used for body contents.
        /// </summary>
        protected internal IEnumerable<Syntax.Syntax> CreateChildSyntaxList(TokenBlock tokens)
        {
            return mSyntaxFactory.CreateSyntaxList(tokens, SyntaxType);
        }

        /// <summary>
        /// Parses an optional bracketed initializer at the start of tokens. If none is found it
        /// returns null, and remainingTokens is still the original block, including its leading
        /// trivia. If one is found, remainingTokens is everything after the matching close bracket,
        /// and leadingTrivia holds the trivia that came before the open bracket.
        /// </summary>
        protected internal InitializerSyntax TryCreateInitializer(TokenBlock tokens, out TokenBlock remainingTokens, out TokenBlock leadingTrivia)
        {
            remainingTokens = tokens;

            tokens = tokens.TrimLeadingTrivia(out leadingTrivia);

            Token leftBracket = tokens.FirstOrDefault();
            // A block that is empty or all trivia is an error rather than "no initializer", so a
            // construct that ends right after its parameter list fails here.
            if (leftBracket == null)
            {
                throw new SyntaxException("No non-trivia tokens found.");
            }

            if (leftBracket.TokenType != TokenType.OpenBracket)
            {
                return null;
            }

            // An open bracket with no matching close bracket is treated as "no initializer"
            // instead of an error.
            Token rightBracket = tokens.NextMatching(leftBracket);
            if (rightBracket == null)
            {
                return null;
            }

            InitializerSyntax initializer = (InitializerSyntax)CreateChildSyntax(tokens.BetweenAndIncluding(leftBracket, rightBracket));

            remainingTokens = tokens.After(rightBracket);

            return initializer;
        }

        /// <summary>
        /// Works on the block's text, not its tokens. For "(Int)x" the first ')' is at 4, so
        /// castTypeName is "Int" and remainingValue is "x". For "(Int)" the ')' is the last
        /// character, so nothing follows it and the result is false.
        /// </summary>
        protected internal static bool TryParseCastPrefix(TokenBlock tokens, out string castTypeName, out string remainingValue)
        {
            var value = tokens.ToString();

            // Search for close parenthesis
            int i = value.IndexOf(')');
            if (value.StartsWith("(", StringComparison.Ordinal) && i > 0 && i < value.Length - 1)
            {
                castTypeName = value.Substring(1, i - 1);
                remainingValue = value.Substring(i + 1);
                return true;
            }
            castTypeName = null;
            remainingValue = null;
            return false;
        }

        /// <summary>
        /// Succeeds only when the text check passes, the first token is an open parenthesis with a
        /// matching close, and at least one non-trivia token follows it. remainingTokens is then
        /// that tail with leading trivia removed. Every failure path leaves castTypeName null.
        /// </summary>
        protected internal static bool TryExtractCastPrefix(TokenBlock tokens, out string castTypeName, out TokenBlock remainingTokens)
        {
            castTypeName = null;
            remainingTokens = tokens;

            if (!TryParseCastPrefix(tokens, out castTypeName, out string remainingValue))
            {
                castTypeName = null;
                return false;
            }

            Token openParenthesis = tokens.First();
            if (openParenthesis.TokenType != TokenType.OpenParenthesis)
            {
                castTypeName = null;
                return false;
            }

            Token closeParenthesis = tokens.NextMatching(openParenthesis);
            if (closeParenthesis == null)
            {
                castTypeName = null;
                return false;
            }

            TokenBlock typeCastRemainingTokens = tokens.After(closeParenthesis);
            if (typeCastRemainingTokens.IsEmpty())
            {
                castTypeName = null;
                return false;
            }

            // A tail made only of trivia counts as no cast, and remainingTokens is reset to the
            // untouched input.
            remainingTokens = typeCastRemainingTokens.TrimLeadingTrivia(out TokenBlock leadingTrivia);
            if (remainingTokens.IsEmpty())
            {
                castTypeName = null;
                remainingTokens = tokens;
                return false;
            }

            return true;
        }
    }
}
