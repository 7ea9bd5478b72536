/*
 * Builds a lambda node as parameters, a spaced arrow and a body. With no parameters, the left side
 * is a NotConnectedSyntax placeholder and ParameterDeclarations is empty. A single parameter
 * appears bare, and several are wrapped in parentheses and separated by comma and space.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.RASL.Syntax
{
    public class LambdaExpressionSyntax : SyntaxNode
    {
        public LambdaExpressionSyntax(Syntax body)
        {
            this.ParameterDeclarations = Array.Empty<ParameterDeclarationSyntax>();
            this.Arrow = new ArrowToken();
            this.Body = body ?? throw new ArgumentNullException(nameof(body));
            // The placeholder renders as "_", giving for example _ => body.
            this.SyntaxParts.Add(new NotConnectedSyntax());
            this.SyntaxParts.Add(TriviaFactory.Space);
            this.SyntaxParts.Add(this.Arrow);
            this.SyntaxParts.Add(TriviaFactory.Space);
            this.SyntaxParts.Add(this.Body);
        }

        /// <summary>
        /// A null single parameter throws before the list constructor runs.
        /// </summary>
        public LambdaExpressionSyntax(ParameterDeclarationSyntax parameterDeclaration, Syntax body) : this([parameterDeclaration ?? throw new ArgumentNullException(nameof(parameterDeclaration))], body)
        {
        }

        public LambdaExpressionSyntax(IReadOnlyList<ParameterDeclarationSyntax> parameterDeclarations, Syntax body)
        {
            if (parameterDeclarations == null) throw new ArgumentNullException(nameof(parameterDeclarations));
            // An empty list is rejected here. The body-only constructor is the only way to build a
            // parameterless lambda.
            if (parameterDeclarations.Count == 0) throw new ArgumentException("At least one parameter declaration is required.", nameof(parameterDeclarations));

            // The list is stored as given, without copying.
            this.ParameterDeclarations = parameterDeclarations;
            this.Arrow = new ArrowToken();
            this.Body = body ?? throw new ArgumentNullException(nameof(body));

            if (parameterDeclarations.Count == 1)
            {
                this.SyntaxParts.Add(parameterDeclarations[0]);
            }
            else
            {
                this.SyntaxParts.Add(new OpenParenthesesToken());
                // With three parameters a, b and c, this renders (a, b, c), followed by a space,
                // the arrow, a space and the body.
                for (var i = 0; i < parameterDeclarations.Count; i++)
                {
                    if (i > 0)
                    {
                        this.SyntaxParts.Add(new CommaToken());
                        this.SyntaxParts.Add(TriviaFactory.Space);
                    }

                    this.SyntaxParts.Add(parameterDeclarations[i]);
                }

                this.SyntaxParts.Add(new CloseParenthesesToken());
            }

            this.SyntaxParts.Add(TriviaFactory.Space);
            this.SyntaxParts.Add(this.Arrow);
            this.SyntaxParts.Add(TriviaFactory.Space);
            this.SyntaxParts.Add(this.Body);
        }

        public IReadOnlyList<ParameterDeclarationSyntax> ParameterDeclarations { get; }
        public ArrowToken Arrow { get; }
        public Syntax Body { get; }
    }
}
