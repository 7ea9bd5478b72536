/*
 * Bracketed initializer holding assignments separated by comma and space. Each new assignment is
 * inserted just before the closing bracket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RASL.Parser;
using Torrovio.RASL;
using Torrovio.RASL;

namespace Torrovio.RASL.Syntax
{
    public class InitializerSyntax : SyntaxNode
    {
        public InitializerSyntax()
        {
            this.OpenBracket = new OpenBracketToken();
            this.CloseBracket = new CloseBracketToken();
            this.SyntaxParts.Add(this.OpenBracket);
            this.SyntaxParts.Add(this.CloseBracket);
        }

        public OpenBracketToken OpenBracket { get; }
        public CloseBracketToken CloseBracket { get; }

        public IEnumerable<AssignmentSyntax> Assignments => this.SyntaxParts.OfType<AssignmentSyntax>();

        public void AddAssignment(AssignmentSyntax assignmentSyntax)
        {
            if (assignmentSyntax == null)
            {
                throw new ArgumentNullException(nameof(assignmentSyntax));
            }

            // This is checked before inserting, so a separator is added only when an assignment
            // already exists.
            var otherAssignment = this.Assignments.Any();

            var closeBracketIndex = this.SyntaxParts.IndexOf(this.CloseBracket);
            this.SyntaxParts.Insert(closeBracketIndex, assignmentSyntax);
            if (otherAssignment)
            {
                // Both inserts use the same index and push the new assignment right, so the final
                // order is comma, space, assignment. For example, [a] plus b becomes [a, b].
                this.SyntaxParts.Insert(closeBracketIndex, TriviaFactory.Space);
                this.SyntaxParts.Insert(closeBracketIndex, new CommaToken());
            }
        }
    }
}
