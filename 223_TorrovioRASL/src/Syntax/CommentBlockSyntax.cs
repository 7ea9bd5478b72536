namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// A block comment, /*text*/. A free-floating comment (one not anchored to a statement) is
    /// written /*~text*/.
    /// </summary>
    public class CommentBlockSyntax : SyntaxNode
    {
        public CommentBlockSyntax() : this(null, false)
        {
        }

        public CommentBlockSyntax(string content, bool isFreeFloating)
        {
            this.Content = content ?? string.Empty;
            this.IsFreeFloating = isFreeFloating;

            this.SyntaxParts.Add(new BeginCommentBlockToken());
            if (this.IsFreeFloating)
            {
                this.SyntaxParts.Add(new FreeFloatingCommentBlockToken());
            }

            if (this.Content.Length > 0)
            {
                this.SyntaxParts.Add(new IdentifierSyntax(this.Content));
            }

            this.SyntaxParts.Add(new EndCommentBlockToken());
        }

        public string Content { get; }

        public bool IsFreeFloating { get; }
    }
}
