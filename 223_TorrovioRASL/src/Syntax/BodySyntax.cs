using System;
using System.Linq;

namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// A list of statements, enclosed in braces unless it is created without them (the automation
    /// itself).
    /// </summary>
    public class BodySyntax : SyntaxNode
    {
        public BodySyntax() : this(true)
        {
        }

        public BodySyntax(bool hasBraces)
        {
            if (hasBraces)
            {
                this.OpenBrace = new OpenBraceToken();
                this.CloseBrace = new CloseBraceToken();
                this.SyntaxParts.Add(this.OpenBrace);
                this.SyntaxParts.Add(this.CloseBrace);
            }
        }

        /// <summary>
        /// Null for a body without braces.
        /// </summary>
        public OpenBraceToken OpenBrace { get; }

        /// <summary>
        /// Null for a body without braces.
        /// </summary>
        public CloseBraceToken CloseBrace { get; }

        /// <summary>
        /// Adds a statement at the end of the body (before the closing brace). With startNewLine
        /// the statement starts on a line of its own (a line break is added unless the body already
        /// ends with one); indentLevel tabs go before it.
        /// </summary>
        public void Add(Syntax syntax, int indentLevel = 0, bool startNewLine = false)
        {
            if (syntax == null)
            {
                throw new ArgumentNullException(nameof(syntax));
            }

            if (startNewLine && !this.EndsWithNewLine())
            {
                this.Insert(TriviaFactory.NewLine);
            }

            if (indentLevel > 0)
            {
                this.Insert(new SyntaxTrivia(new string('\t', indentLevel)));
            }

            this.Insert(syntax);
        }

        /// <summary>
        /// Adds a line break at the end of the body, so the closing brace stands on its own line.
        /// </summary>
        public void AddNewLine()
        {
            this.Insert(TriviaFactory.NewLine);
        }

        private void Insert(Syntax syntax)
        {
            if (this.CloseBrace == null)
            {
                this.SyntaxParts.Add(syntax);
                return;
            }

            this.SyntaxParts.Insert(this.SyntaxParts.IndexOf(this.CloseBrace), syntax);
        }

        private bool EndsWithNewLine()
        {
            var parts = this.SyntaxParts.ToList();
            int end = this.CloseBrace == null ? parts.Count : parts.IndexOf(this.CloseBrace);
            if (end == 0)
            {
                return true;
            }

            string text = parts[end - 1].ToString();
            return parts[end - 1] is SyntaxTrivia && text.EndsWith("\n", StringComparison.Ordinal);
        }
    }
}
