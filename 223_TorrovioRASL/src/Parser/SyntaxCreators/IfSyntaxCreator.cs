/*
 * Parses "if (left op right) { ... }" with an optional "else { ... }" into an IfSyntax. The steps
 * run in order: check the keyword, find the parentheses with NextMatching, and split the condition
 * at the comparison token chosen by GetComparisonToken. Both sides are then parsed through
 * CreateChildSyntax, and both bodies through the injected IBodySyntaxCreator. Trivia captured
 * along the way is then copied onto the syntax parts. The creator declines only for a
 * parameter-declaration parent or a non-If first token; after that every malformed part throws a
 * SyntaxException at the offending token.
 */
using System;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    /// <summary>
    /// Creates an if statement syntax
    /// </summary>
    [Service(typeof(IIfSyntaxCreator), ServiceType.Singleton, SupportedContainers.All)]
    public class IfSyntaxCreator : BaseSyntaxCreator<IfSyntax>, IIfSyntaxCreator
    {
        #region Constructors

        /// <summary>
        /// Takes the body creator directly, so the braced bodies are built by it rather than
        /// through CreateChildSyntax.
        /// </summary>
        public IfSyntaxCreator(ISyntaxFactory syntaxFactory, IBodySyntaxCreator bodySyntaxCreator)
            : base(syntaxFactory)
        {
            // Used for both the if body and the else body.
            mBodySyntaxCreator = bodySyntaxCreator;
        }

        #endregion

        #region Implementation of BaseSyntaxCreator<IfSyntax>

        /// <summary>
        /// Gets the priority of the this syntax creator
        /// </summary>
        public override SyntaxCreatorPriority Priority
        {
            // Medium priority.
            get { return SyntaxCreatorPriority.Medium; }
        }

        /// <summary>
        /// Creates syntax from the specified tokens or returns false if it can't
        /// </summary>
        /// <param name="tokens">tokens</param>
        /// <param name="parentSyntaxType">parent syntax type</param>
        /// <param name="syntax">syntax object</param>
        /// <returns>true if success, false otherwise</returns>
        protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            // Assigned first so every false return leaves a null syntax.
            syntax = null;

            // An if is never parsed inside a parameter declaration.
            if (parentSyntaxType == typeof(ParameterDeclarationSyntax))
            {
                return false;
            }

            // Check for if keyword
            var ifToken = tokens.First();
            // Compares the raw first token, so leading trivia makes the block fail here.
            if (ifToken.TokenType != TokenType.If)
            {
                return false;
            }

            // Grab (
            var openParenthesis = tokens.NextNonTrivia(ifToken, out var ifTrivia);
            // Only trivia may sit between "if" and "("; that trivia is kept in ifTrivia and later
            // becomes the open parenthesis token's leading trivia.
            if (openParenthesis.TokenType != TokenType.OpenParenthesis)
            {
                throw new SyntaxException("Expected (", openParenthesis.Index);
            }

            // Grab )
            var closeParenthesis = tokens.NextMatching(openParenthesis);
            // The error for an unmatched parenthesis points at the last token of the block.
            if (closeParenthesis == null)
            {
                throw new SyntaxException("Expected )", tokens.Last().Index);
            }

            // Create a token block for if statment logic
            var statementBlock = tokens.Between(openParenthesis, closeParenthesis);
            // The trivia trimmed from the end of the condition later becomes the leading trivia of
            // the close parenthesis token.
            statementBlock = statementBlock.TrimTrivia(out var preOpenParenTokens, out var trailingTokens);
            // Find compare operand
            ComparisonToken compareTokenSyntax;
            // The operator is located before either side is parsed, because the two sides are cut
            // out around it.
            var compareToken = GetComparisonToken(statementBlock, out compareTokenSyntax);
            if (compareToken == null)
            {
                throw new SyntaxException("Expected comparison operator", statementBlock.First().Index);
            }

            // Everything before the operator is the left clause. Its leading trivia stays with the
            // clause, and its trailing trivia moves to the front of the comparison token.
            var leftBlock = statementBlock.Before(compareToken).TrimTrivia(out var leftLeadingTrivia, out var leftTrailingTrivia);
            var left = CreateChildSyntax(leftBlock);
            // Everything after the operator is the right clause, and the trivia before it becomes
            // the right clause's leading trivia.
            var rightBlock = statementBlock.After(compareToken).TrimTrivia(out var preRightTrivia, out var rightTrailingTrivia);
            var right = CreateChildSyntax(rightBlock);

            // Grab first {
            var openBrace = tokens.NextNonTrivia(closeParenthesis, out var preOpenBraceTrivia);
            // The body brace must follow the close parenthesis, with only trivia between; that
            // trivia becomes the if body's leading trivia.
            if (openBrace.TokenType != TokenType.OpenBrace)
            {
                throw new SyntaxException("Expected {", openBrace.Index);
            }

            // Grab first }
            var closeBrace = tokens.NextMatching(openBrace);
            if (closeBrace == null)
            {
                throw new SyntaxException("Expected }", tokens.Last().Index);
            }

            // Create a token block for if statement body
            var ifBodyBlock = tokens.BetweenAndIncluding(openBrace, closeBrace);
            ifBodyBlock = ifBodyBlock.TrimTrivia(out _, out var ifBodyTrailingTrivia);
            BodySyntax ifBodySyntax;
            // The body is taken from the out parameter; the call's return value is not checked.
            mBodySyntaxCreator.CreateBodySyntax(ifBodyBlock, out ifBodySyntax);

            // These stay null when there is no else, and the ElseKeyword check below depends on
            // that.
            BodySyntax elseBodySyntax = null;
            TokenBlock elseKeywordTrivia = null;
            // Any non-trivia token after the if body must be "else": for example, "if (a == b) { }
            // x" throws "Expected else" at "x".
            var elseToken = tokens.NextNonTrivia(closeBrace, out var preElseTokens);
            if (elseToken != null)
            {
                if (elseToken.TokenType != TokenType.Else)
                {
                    throw new SyntaxException("Expected else", elseToken.Index);
                }

                // The trivia between "else" and its brace is kept for the else body's leading
                // trivia.
                var elseOpenBrace = tokens.NextNonTrivia(elseToken, out elseKeywordTrivia);
                if (elseOpenBrace.TokenType != TokenType.OpenBrace)
                {
                    throw new SyntaxException("Expected {", elseOpenBrace.Index);
                }

                var elseCloseBrace = tokens.NextMatching(elseOpenBrace);
                if (elseCloseBrace == null)
                {
                    throw new SyntaxException("Expected }", tokens.Last().Index);
                }

                var elseBodyBlock = tokens.BetweenAndIncluding(elseOpenBrace, elseCloseBrace);
                // Unlike the if body, this block is not trimmed of trivia before it is parsed.
                mBodySyntaxCreator.CreateBodySyntax(elseBodyBlock, out elseBodySyntax);
            }

            var ifSyntax = new IfSyntax(
                left, 
                compareTokenSyntax, 
                right, 
                ifBodySyntax, 
                elseBodySyntax);

            // Each piece of captured trivia is put back at the position it held in the source, so
            // the tree carries the original spacing.
            ifSyntax.OpenParenthesesToken.ReplaceLeadingTrivia(ifTrivia.ToString());
            ifSyntax.LeftClause.ReplaceLeadingTrivia(leftLeadingTrivia.ToString());
            ifSyntax.ComparisonToken.ReplaceLeadingTrivia(leftTrailingTrivia.ToString());
            ifSyntax.RightClause.ReplaceLeadingTrivia(preRightTrivia.ToString());
            ifSyntax.CloseParenthesesToken.ReplaceLeadingTrivia(trailingTokens.ToString());
            ifSyntax.IfBody.ReplaceLeadingTrivia(preOpenBraceTrivia.ToString());

            // Only applies when an else branch was parsed; without one, ifBodyTrailingTrivia is
            // not attached anywhere.
            if (ifSyntax.ElseKeyword != null)
            {
                ifSyntax.ElseKeyword.ReplaceLeadingTrivia(preElseTokens.ToString());
                ifSyntax.ElseBody.ReplaceLeadingTrivia(elseKeywordTrivia.ToString());
                // The trivia trimmed from the end of the if-body block is attached as the else
                // body's trailing trivia.
                ifSyntax.ElseBody.ReplaceTrailingTrivia(ifBodyTrailingTrivia.ToString());
            }

            syntax = ifSyntax;
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the comparison token for the if statement
        /// </summary>
        /// <param name="tokens">tokens</param>
        /// <param name="compareTokenSyntax">compare token syntax</param>
        /// <returns>compare token</returns>
        private Token GetComparisonToken(TokenBlock tokens, out ComparisonToken compareTokenSyntax)
        {
            // Each operator type is searched across the whole block in a fixed order, so the
            // earlier types win regardless of position. In "a < b == c" the Equals token is
            // chosen, giving the left side "a < b" and the right side "c".
            var compareToken = tokens.FirstOrDefault(t => t.TokenType == TokenType.Equals);
            if (compareToken != null)
            {
                compareTokenSyntax = new EqualsToken();
                return compareToken;
            }

            compareToken = tokens.FirstOrDefault(t => t.TokenType == TokenType.NotEquals);
            if (compareToken != null)
            {
                compareTokenSyntax = new NotEqualsToken();
                return compareToken;
            }

            compareToken = tokens.FirstOrDefault(t => t.TokenType == TokenType.GreaterThan);
            if (compareToken != null)
            {
                compareTokenSyntax = new GreaterThanToken();
                return compareToken;
            }

            compareToken = tokens.FirstOrDefault(t => t.TokenType == TokenType.GreaterThanOrEquals);
            if (compareToken != null)
            {
                compareTokenSyntax = new GreaterThanOrEqualsToken();
                return compareToken;
            }

            compareToken = tokens.FirstOrDefault(t => t.TokenType == TokenType.LessThan);
            if (compareToken != null)
            {
                compareTokenSyntax = new LessThanToken();
                return compareToken;
            }

            compareToken = tokens.FirstOrDefault(t => t.TokenType == TokenType.LessThanOrEquals);
            if (compareToken != null)
            {
                compareTokenSyntax = new LessThanOrEqualsToken();
                return compareToken;
            }

            // No operator was found; the caller turns this null into a SyntaxException.
            compareTokenSyntax = null;
            return null;
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Builds the braced if and else bodies.
        /// </summary>
        private readonly IBodySyntaxCreator mBodySyntaxCreator;

        #endregion
    }
}
