/*
 * Each access builds a new trivia, so no instance is shared between parents.
 */
using System;

namespace Torrovio.RASL.Syntax
{
    public static class TriviaFactory
    {
        public static SyntaxTrivia Space => new SyntaxTrivia(" ");
        public static SyntaxTrivia Tab => new SyntaxTrivia("\t");
        public static SyntaxTrivia NewLine => new SyntaxTrivia(Environment.NewLine);
    }
}
