/*
 * Parallel block node rendered in order as the Parallel keyword, empty parentheses, a space, and a
 * bracketed Timeout assignment. A newline and the body follow.
 */
using System;
using Torrovio.RASL;
using Torrovio.RASL;
using Torrovio.RASL;
using Torrovio.RASL.Parser;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class ParallelSyntax : BaseBlockSyntax, IBodyContainer
    {
        /// <summary>
        /// The body-only form uses a timeout of 0, which is still written out as a Timeout
        /// assignment.
        /// </summary>
        public ParallelSyntax(BodySyntax bodySyntax) : this(bodySyntax, 0)
        {
        }

        public ParallelSyntax(BodySyntax bodySyntax, int timeout)
        {
            // A null body throws before any part is built.
            this.Body = bodySyntax ?? throw new ArgumentNullException(nameof(bodySyntax));
            this.ParallelKeyword = new KeywordSyntax(Keyword.Parallel);
            this.Timeout = timeout;

            this.SyntaxParts.Add(this.ParallelKeyword);
            this.SyntaxParts.Add(new OpenParenthesesToken());
            this.SyntaxParts.Add(new CloseParenthesesToken());
            this.SyntaxParts.AddSpace();
            this.SyntaxParts.Add(new OpenBracketToken());
            // The assignment is created here and not kept in a property. Only the int survives, in
            // Timeout.
            this.SyntaxParts.Add(new AssignmentSyntax("Timeout", new NumericLiteralSyntax(timeout)));
            this.SyntaxParts.Add(new CloseBracketToken());
            this.SyntaxParts.AddNewLine();
            this.SyntaxParts.Add(bodySyntax);
        }

        public int Timeout { get; }
        public KeywordSyntax ParallelKeyword { get; }
        public BodySyntax Body { get; }
    }
}
