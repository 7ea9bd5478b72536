/*
 * Recognises member access on the result of a parameterless call, such as "Foo().Bar". It builds
 * an InvokeReferenceSyntax from the called name and the member path after the dot. An optional
 * cast prefix, a bracketed "Name[Type]" form and chained empty calls such as "A().B().C" are
 * folded into the called name. Any mismatch in shape returns false; the method never throws.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using System.Linq;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates syntax for invoke references
    /// </summary>
    [Service(typeof(IInvokeReferenceSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class InvokeReferenceSyntaxCreator : BaseSyntaxCreator<InvokeReferenceSyntax>, IInvokeReferenceSyntaxCreator
    {
        public InvokeReferenceSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        { }

        /// <summary>
        /// High priority.
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            get { return SyntaxCreatorPriority.High; }
        }

        protected internal override bool TryCreateInternal(TokenBlock tokens, System.Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            syntax = null;

            // Stays null unless a cast prefix is present; it is attached only to the called
            // identifier.
            string type = null;
            var tokenWorking = tokens;
            var first = tokenWorking.First();
            if (first.TokenType != TokenType.Identifier)
            {
                // If the block does not start with an identifier, a cast prefix may precede it;
                // tokenWorking then becomes the tokens after the cast.
                if (!TryExtractCastPrefix(tokens, out type, out tokenWorking))
                {
                    return false;
                }
                first = tokenWorking.First();
                if (first.TokenType != TokenType.Identifier)
                {
                    return false;
                }
            }

            // Matches Identifier, "[", Identifier and "]" with no trivia between them, then a
            // dotted identifier. For "Gen", "[", "T", "]", ".Make" the indexer becomes "Gen.T" and
            // first moves to ".Make".
            string genericTypeIndexer = null;
            var next = tokenWorking.Next(first);
            if (next != null && next.TokenType == TokenType.OpenBracket)
            {
                var nextNext = tokenWorking.Next(next);
                if (nextNext != null && nextNext.TokenType == TokenType.Identifier)
                {
                    var afterIndexer = tokenWorking.Next(nextNext);
                    if (afterIndexer != null && afterIndexer.TokenType == TokenType.CloseBracket)
                    {
                        var afterClose = tokenWorking.NextNonTrivia(afterIndexer, out _);
                        if (afterClose != null && afterClose.TokenType == TokenType.Identifier && afterClose.Value.StartsWith("."))
                        {
                            genericTypeIndexer = first.Value + "." + nextNext.Value;
                            first = afterClose;
                        }
                    }
                }
            }

            // The "(" must follow the name directly; trivia in between fails the match.
            var openParenthesisToken = tokenWorking.Next(first);
            if (openParenthesisToken == null || openParenthesisToken.TokenType != TokenType.OpenParenthesis)
            {
                return false;
            }

            // Only empty argument lists match, so "Foo(x).Bar" is declined.
            var firstParamToken = tokenWorking.Next(openParenthesisToken);
            if (firstParamToken == null || firstParamToken.TokenType != TokenType.CloseParenthesis)
            {
                return false;
            }

            var afterParameterList = tokenWorking.Next(firstParamToken);
            // The member token must follow ")" directly and its value must begin with a dot.
            if (afterParameterList == null || afterParameterList.TokenType != TokenType.Identifier)
            {
                return false;
            }

            if (!afterParameterList.Value.StartsWith("."))
            {
                return false;
            }

            // With an indexer, "Gen.T" plus ".Make" gives "Gen.T.Make".
            var value = genericTypeIndexer != null ? genericTypeIndexer + first.ToString() : first.ToString();
            var postInvoke = tokenWorking.NextNonTrivia(afterParameterList, out _);
            // Folds each further "()" plus dotted member into the called name. For "A().B().C":
            // value starts as "A", finds "()" after ".B", and becomes "A().B". The member then
            // moves to ".C", and the loop ends when nothing follows.
            while (postInvoke != null && postInvoke.TokenType == TokenType.OpenParenthesis)
            {
                var nestedClose = tokenWorking.NextMatching(postInvoke);
                if (nestedClose == null)
                {
                    // The loop exits with postInvoke still on "(", so the check below declines the
                    // block.
                    break;
                }

                var nestedContents = tokenWorking.After(postInvoke).Before(nestedClose).TrimTrivia();
                if (nestedContents.Any())
                {
                    // A nested call with arguments stops the fold, and the block is then declined.
                    break;
                }

                var followingToken = tokenWorking.NextNonTrivia(nestedClose, out _);
                if (followingToken == null || followingToken.TokenType != TokenType.Identifier || !followingToken.Value.StartsWith("."))
                {
                    // A chain that ends in a call, such as "A().B()", stops here and is then
                    // declined.
                    break;
                }

                value += "()" + afterParameterList.Value;
                afterParameterList = followingToken;
                postInvoke = tokenWorking.NextNonTrivia(afterParameterList, out _);
            }

            if (postInvoke != null && postInvoke.TokenType == TokenType.OpenParenthesis)
            {
                return false;
            }

            // Every token from the last member to the end of the block is included, with leading
            // dots stripped: ".C" becomes "C".
            var afterParameterListToken = tokenWorking.AfterAndIncluding(afterParameterList).ToString().TrimStart('.');
            // Declines when only dots or whitespace remain after the call.
            if (string.IsNullOrWhiteSpace(afterParameterListToken))
            {
                return false;
            }

            // The cast type, if any, goes on the called identifier and not on the member.
            var identifierSyntax = new IdentifierSyntax(value, type);
            var afterIdentifierSyntax = new IdentifierSyntax(afterParameterListToken);
            var invokeReferenceSyntax = new InvokeReferenceSyntax(identifierSyntax, afterIdentifierSyntax);

            syntax = invokeReferenceSyntax;

            return true;
        }
    }
}
