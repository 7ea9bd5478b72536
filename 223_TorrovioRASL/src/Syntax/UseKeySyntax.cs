/*
 * Builds a use-key statement made of the keyword, the target in parentheses, and a braced block of
 * assignments. The constructor first emits an empty brace pair. It then copies only the assignment
 * parts of the given body into that block through AddAssignment. Assignments and GetAssignment
 * read back whatever currently sits in SyntaxParts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RASL.Syntax 
{ 

    public class UseKeySyntax : SyntaxNode
    {
        /// <summary>
        /// With only a target, the node uses a new BodySyntax(false), which starts its block empty
        /// of assignments.
        /// </summary>
        public UseKeySyntax(IdentifierSyntax targetIdentifier)
            : this(targetIdentifier, new BodySyntax(false)) { }

        public UseKeySyntax(IdentifierSyntax targetIdentifier, BodySyntax body)
            : this((Syntax)targetIdentifier, body) { }

        public UseKeySyntax(Syntax targetSyntax, BodySyntax body)
        {
            if (targetSyntax == null) throw new ArgumentNullException(nameof(targetSyntax));
            if (body == null) throw new ArgumentNullException(nameof(body));

            Keyword = new UseKeyKeywordSyntax();
            TargetSyntax = targetSyntax;

            SyntaxParts.Add(Keyword);
            SyntaxParts.AddSpace();
            SyntaxParts.Add(new OpenParenthesesToken());
            SyntaxParts.Add(TargetSyntax);
            SyntaxParts.Add(new CloseParenthesesToken());
            SyntaxParts.AddSpace();

            // The braces start empty with a space between them, and AddAssignment later inserts
            // before the closing brace.
            SyntaxParts.Add(new OpenBraceToken());
            SyntaxParts.AddSpace();
            SyntaxParts.Add(new CloseBraceToken());


            // Only AssignmentSyntax parts of the body are kept, and any other body parts are
            // dropped. ToList takes a snapshot before SyntaxParts is changed.
            var assignments = body.SyntaxParts.OfType<AssignmentSyntax>().ToList();
            foreach (var item in assignments)
            {
                AddAssignment(item);
            }
        }

        public UseKeyKeywordSyntax Keyword { get; }
        public Syntax TargetSyntax { get; }

        /// <summary>
        /// Returns the invoked identifier for a method-call target and the target itself for an
        /// identifier. Any other kind of target gives null.
        /// </summary>
        public IdentifierSyntax TargetIdentifier
        {
            get
            {
                if (TargetSyntax is MethodInvokeSyntax methodInvokeSyntax)
                {
                    return methodInvokeSyntax.Identifier;
                }
                return TargetSyntax as IdentifierSyntax;
            }
        }

        public IEnumerable<AssignmentSyntax> Assignments => SyntaxParts.OfType<AssignmentSyntax>();

        public void AddAssignment(AssignmentSyntax assignmentSyntax)
        {
            if (assignmentSyntax == null)
                throw new ArgumentNullException(nameof(assignmentSyntax));

            // The last close brace here is the one added by the constructor. Each insert lands
            // just before it, so the block "{ }" becomes "{ a = 1; }" and then "{ a = 1; b = 2;
            // }", keeping the order of the calls.
            var closeBrace = SyntaxParts.OfType<CloseBraceToken>().Last();
            int insertIndex = SyntaxParts.IndexOf(closeBrace);

            SyntaxParts.Insert(insertIndex, assignmentSyntax);
            SyntaxParts.Insert(insertIndex + 1, new SemiColonToken());
            SyntaxParts.Insert(insertIndex + 2, TriviaFactory.Space);
        }

        public AssignmentSyntax GetAssignment(string propertyName)
        {
            // A null or blank name returns null instead of searching.
            if (string.IsNullOrWhiteSpace(propertyName))
                return null;

            // Returns the first assignment whose left side is an identifier with exactly this
            // name, compared case-sensitively, or null if none matches.
            return Assignments.FirstOrDefault(a =>
                a.Left is IdentifierSyntax left &&
                string.Equals(left.Value, propertyName, StringComparison.Ordinal));
        }



    }

}
