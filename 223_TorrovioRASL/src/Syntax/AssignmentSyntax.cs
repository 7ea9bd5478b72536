using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RASL.Syntax
{
    public class AssignmentSyntax : StatementSyntax
    {
        public AssignmentSyntax(string identifierName, Syntax right) : this(new IdentifierSyntax(identifierName), right)
        {
        }

        public AssignmentSyntax(Syntax left, Syntax right) : this(left, right, null)
        {
        }

        /// <summary>
        /// Comments on the right-hand side stand between the assignment token and the value.
        /// </summary>
        public AssignmentSyntax(Syntax left, Syntax right, IEnumerable<CommentBlockSyntax> rightHandSideComments)
        {
            this.Left = left ?? throw new ArgumentNullException(nameof(left));
            this.Right = right ?? throw new ArgumentNullException(nameof(right));
            this.AssignmentToken = new AssignmentToken();

            this.SyntaxParts.Add(this.Left);
            this.SyntaxParts.AddSpace();
            this.SyntaxParts.Add(this.AssignmentToken);
            this.SyntaxParts.AddSpace();
            if (rightHandSideComments != null)
            {
                foreach (var comment in rightHandSideComments)
                {
                    this.SyntaxParts.Add(comment);
                    this.SyntaxParts.AddSpace();
                }
            }

            this.SyntaxParts.Add(this.Right);
        }

        public Syntax Left { get; }
        public AssignmentToken AssignmentToken { get; }
        public Syntax Right { get; }

        public IEnumerable<CommentBlockSyntax> GetRightHandSideComments()
        {
            int assignmentIndex = this.SyntaxParts.IndexOf(this.AssignmentToken);
            return this.SyntaxParts.Skip(assignmentIndex + 1).OfType<CommentBlockSyntax>();
        }
    }
}
