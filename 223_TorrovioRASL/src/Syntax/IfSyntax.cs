/*
 * Builds an if statement node: the keyword, a parenthesized comparison of two clauses, a newline
 * and the if body. When an else body is given, it adds a newline, the else keyword, another
 * newline and the else body. Both clauses and the comparison token are required, and the if body
 * defaults to an empty BodySyntax.
 */
using System;
using Torrovio.RASL;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class IfSyntax : SyntaxNode, IBodyContainer
    {
        public IfSyntax(Syntax leftClause, ComparisonToken comparisonToken, Syntax rightClause, BodySyntax ifBodySyntax, BodySyntax elseBody)
        {
            this.IfKeyword = new KeywordSyntax(Parser.Keyword.If);
            this.OpenParenthesesToken = new OpenParenthesesToken();
            this.LeftClause = leftClause ?? throw new ArgumentNullException(nameof(leftClause));
            this.ComparisonToken = comparisonToken ?? throw new ArgumentNullException(nameof(comparisonToken));
            this.RightClause = rightClause ?? throw new ArgumentNullException(nameof(rightClause));
            this.CloseParenthesesToken = new CloseParenthesesToken();
            this.IfBody = ifBodySyntax ?? new BodySyntax();

            // ElseKeyword and ElseBody stay null without an else body, and the else parts are
            // added only in that case.
            if (elseBody != null)
            {
                this.ElseKeyword = new KeywordSyntax(Parser.Keyword.Else);
                this.ElseBody = elseBody;
            }

            this.SyntaxParts.Add(this.IfKeyword);
            this.SyntaxParts.AddSpace();
            this.SyntaxParts.Add(this.OpenParenthesesToken);
            // Spaces go after the keyword and on both sides of the comparison token, but none sit
            // just inside the parentheses.
            this.SyntaxParts.Add(this.LeftClause);
            this.SyntaxParts.AddSpace();
            this.SyntaxParts.Add(this.ComparisonToken);
            this.SyntaxParts.AddSpace();
            this.SyntaxParts.Add(this.RightClause);
            this.SyntaxParts.Add(this.CloseParenthesesToken);
            this.SyntaxParts.AddNewLine();
            this.SyntaxParts.Add(this.IfBody);

            if (this.ElseBody != null)
            {
                this.SyntaxParts.AddNewLine();
                this.SyntaxParts.Add(this.ElseKeyword); 
                this.SyntaxParts.AddNewLine();
                this.SyntaxParts.Add(this.ElseBody);
            }
        }

        /// <summary>
        /// Reports Else as the token type that may continue this statement.
        /// </summary>
        public override Parser.TokenType ContinuationTokenType => Parser.TokenType.Else;

        public KeywordSyntax IfKeyword { get; }
        public OpenParenthesesToken OpenParenthesesToken { get; }
        public Syntax LeftClause { get; }
        public ComparisonToken ComparisonToken { get; }
        public Syntax RightClause { get; }
        public CloseParenthesesToken CloseParenthesesToken { get; }
        /// <summary>
        /// Through IBodyContainer only the if body is exposed. The else body is reachable only
        /// through ElseBody.
        /// </summary>
        BodySyntax IBodyContainer.Body => this.IfBody;

        public BodySyntax IfBody { get; }
        public KeywordSyntax ElseKeyword { get; }
        public BodySyntax ElseBody { get; }
    }
}
